/*
 * Attribute for a list field, holding a property name that is empty by default and a foldable flag
 * that is true by default.
 */
using UnityEngine;

namespace NorneFen
{
	public class AdvancedListAttribute : PropertyAttribute {

		public readonly string propertyName;
		public readonly bool foldable;

		public AdvancedListAttribute( string propertyName="", bool foldable=true) {
			this.propertyName = propertyName;
			this.foldable = foldable;
		}
	}
}
