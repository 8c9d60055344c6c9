/*
 * Carries the name of another field or property and reads that member's value from a container by
 * reflection, as text.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace NorneFen
{
    public class DisplayMemberAttribute : PropertyAttribute
    {
        /// <summary>
        /// Includes static members, so GetMemberValue finds them too.
        /// </summary>
        public static BindingFlags defaultBindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public string memberName;

        public DisplayMemberAttribute(string memberName)
        {
            this.memberName = memberName;
        }
        
        public string GetMemberValue(object container)
        {
            object value = null;
            Type type = container.GetType();
            FieldInfo field = type.GetField(memberName, defaultBindingFlags);
            PropertyInfo property = type.GetProperty(memberName, defaultBindingFlags);
            // A field wins over a same-named property; a missing member gives null, while a member
            // holding null gives an empty string.
            if (field != null)
                value = field.GetValue(container);
            else if (property != null)
                value = property.GetValue(container, null);
            else
                return null;
            if (value == null)
                return string.Empty;
            else
                return value.ToString();
        }
    }
}
