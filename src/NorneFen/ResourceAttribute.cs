/*
 * Property attribute that marks a string field as either a resource name or a resource path.
 */
using System;
using UnityEngine;

namespace NorneFen {
	public class ResourceAttribute : PropertyAttribute {
		public Type type;

		public ResourceAttribute(Type type) {
			this.type = type;
		}

		public enum Type {
			Name,
			Path,
		}
	}
}
