/*
 * Attribute attaching a description text to a serialized field.
 */
using UnityEngine;

namespace NorneFen
{
	public class DescriptionAttribute : PropertyAttribute {

		public string description = string.Empty;

		public DescriptionAttribute( string description ) {
			this.description = description;
		}
	}
}
