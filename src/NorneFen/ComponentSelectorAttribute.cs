/*
 * Attribute naming the component type a field accepts. It builds on AdvancedListAttribute with an
 * empty property name and a foldable list.
 */
using System;
using UnityEngine;

namespace NorneFen
{
	public class ComponentSelectorAttribute : AdvancedListAttribute {
		public Type componentType;
		public bool allowSceneObjects;
		public bool includeChildren;

		/// <summary>
		/// By default scene objects are allowed and children are excluded.
		/// </summary>
		public ComponentSelectorAttribute( Type componentType ) : base(string.Empty, true) {
			this.componentType = componentType;
			this.includeChildren = false;
			this.allowSceneObjects = true;
		}

		public ComponentSelectorAttribute( Type componentType, bool allowSceneObjects, bool includeChildren ) : base(string.Empty, true) {
			this.componentType = componentType;
			this.allowSceneObjects = allowSceneObjects;
			this.includeChildren = includeChildren;
		}
	}
}
