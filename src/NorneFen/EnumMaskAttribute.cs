using System;
using UnityEngine;

namespace NorneFen
{
	public class EnumMaskAttribute : PropertyAttribute {

		public Type enumType;

		/// <summary>
		/// Stores the enum type whose values make up the mask.
		/// </summary>
		public EnumMaskAttribute( Type enumType ) {
			this.enumType = enumType;
		}
	}
}
