/*
 * Attribute recording a base type for a field that holds a type name.
 */
using System;
using UnityEngine;

namespace NorneFen
{
	public class TypeNameAttribute : PropertyAttribute {

		public Type baseType;

		public TypeNameAttribute( Type baseType ) {
			this.baseType = baseType;
		}
	}
}
