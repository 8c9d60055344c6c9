/*
 * An inspector property attribute that stores the string id passed to it.
 */
using UnityEngine;

namespace NorneFen {
	public class TogglerAttribute : PropertyAttribute {
		public string id = string.Empty;

		public TogglerAttribute(string id) {
			this.id = id;
		}
	}
}
