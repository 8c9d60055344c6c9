/*
 * Editor selection attributes. One limits a field to DataContainer components, or to another given
 * component type; the other tags a field with an optional item type.
 */
using UnityEngine;
using System;

namespace NorneFen
{
    public class DataContainerAttribute : ComponentSelectorAttribute
    {
        /// <summary>
        /// The default form allows scene objects.
        /// </summary>
        public DataContainerAttribute()
            : base(typeof(DataContainer), true, true)
        {
        }

        public DataContainerAttribute(bool allowSceneObjects)
            : base(typeof(DataContainer), allowSceneObjects, true)
        {
        }

        public DataContainerAttribute(Type componentType, bool allowSceneObjects)
            : base(componentType, allowSceneObjects, true)
        {
        }
    }

    public class DataContainerItemAttribute : PropertyAttribute
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public System.Type itemType = null;

        public DataContainerItemAttribute()
        {
        }

        public DataContainerItemAttribute(System.Type itemType)
        {
            this.itemType = itemType;
        }
    }
}
