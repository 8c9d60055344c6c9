/*
 * Attribute holding how many bits a field's bit list has, 32 by default.
 */
using UnityEngine;

namespace NorneFen
{
	public class BitListAttribute : PropertyAttribute {

		public readonly int bitCount;

		public BitListAttribute( int bitCount=32 ) {
			this.bitCount = bitCount;
		}
	}
}
