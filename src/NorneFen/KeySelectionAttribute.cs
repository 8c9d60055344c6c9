/*
 * KeySelectionAttribute looks up, once at construction, a method that lists the selectable entries
 * for a field, searching the given type first and then its base types. SelectionComparer reads a
 * field's current value by reflection and checks it against a target. The result is Equal when
 * they match, Unequal when the target appears among the listed keys or values, and NotContain when
 * it does not. The remaining results report a missing method or a method whose result is not an
 * IList.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	public class SelectionComparer
	{
		public enum Comparer
		{
			Equal,
			Unequal,
			NotContain,
			InvalidKeyList,
			InvalidMethodInfo,
		}

		public static Comparer CompareKey( object instance, string fieldName, string targetKey )
		{
			var type = instance.GetType();
			// This lookup finds public fields only.
			var field = type.GetField(fieldName);
			// A field value that is not a string becomes null here, and then it is Equal only to a
			// null target.
			var sourceKey = field.GetValue(instance) as string;

			if ( sourceKey == targetKey ) {
				return Comparer.Equal;
			}

			var attributes = field.GetCustomAttributes(typeof(KeySelectionAttribute), true);
			// The field is expected to carry the attribute, and the first one found supplies the
			// listing method.
			var attribute = attributes[0] as KeySelectionAttribute;

			var keyList = new List<string>();

            if (attribute.methodInfo == null)
            {
                LogMon.LogError("ComparerSelectionKeyOrValue.ComparerKey : Method is null. targetKey(" + targetKey + ")" );
                return Comparer.InvalidMethodInfo;
            }

			// An instance method is called on the inspected object and a static one with no
			// target; a result that is not an IList becomes null.
			var elementList = attribute.useSerializedObject ? attribute.methodInfo.Invoke(instance, null) as IList : attribute.methodInfo.Invoke(null, null) as IList;
			if ( elementList == null ) {
				return Comparer.InvalidKeyList;
			}

			// Non-empty strings are taken as keys directly, and IKeySelection elements add their
			// selectionKey; empty strings and other elements are dropped. For example, "A", "" and
			// an item with key "B" yield the keys A and B.
			foreach( var element in elementList ) {
				var key = element as string;
				if ( !string.IsNullOrEmpty( key ) ) {
					keyList.Add( key );
					continue;
				}

				var ks = element as IKeySelection;
				if ( ks != null ) {
					keyList.Add( ks.selectionKey );
					continue;
				}
			}

			// Unequal means the target is a valid choice that differs from the current value.
			if ( keyList.Contains( targetKey) ) {
				return Comparer.Unequal;
			}

            LogMon.LogError("ComparerSelectionKeyOrValue.ComparerKey : targetKey(" + targetKey + ") is not contain!!",null );
			return Comparer.NotContain;
		}

		public static Comparer CompareValue( object instance, string fieldName, object targetValue )
		{
			var type = instance.GetType();
			var field = type.GetField(fieldName);
			var sourceValue = field.GetValue(instance);

			// This compares references, so values boxed separately, such as two equal ints, do not
			// match here, while Contains below compares with Equals.
			if ( sourceValue == targetValue ) {
				return Comparer.Equal;
			}

			var attributes = field.GetCustomAttributes(typeof(KeySelectionAttribute), true);
			var attribute = attributes[0] as KeySelectionAttribute;

			var keyList = new List<object>();

            if (attribute.methodInfo == null)
            {
                return Comparer.InvalidMethodInfo;
            }

			var elementList = attribute.useSerializedObject ? attribute.methodInfo.Invoke(instance, null) as IList : attribute.methodInfo.Invoke(null, null) as IList;
			if ( elementList == null ) {
				return Comparer.InvalidKeyList;
			}

			// Only IKeySelection elements contribute here, through selectionValue; plain strings
			// are ignored.
			foreach( var element in elementList ) {
				var ks = element as IKeySelection;
				if ( ks != null ) {
					keyList.Add( ks.selectionValue );
					continue;
				}
			}

			if ( keyList.Contains( targetValue ) ) {
				return Comparer.Unequal;
			}

			return Comparer.NotContain;
		}
	}

	public class KeySelectionAttribute : PropertyAttribute {

		public Type keyType;
		public MethodInfo methodInfo;
		public bool useSerializedObject;
		public bool includeNone;

		/// <summary>
		/// Depending on isInstanceMethod, methodName is looked up as an instance method or a static
		/// method, public or not.
		/// </summary>
		public KeySelectionAttribute( Type type, string methodName, bool isInstanceMethod=false, bool includeNone=true ) {

			this.keyType = type;
			this.useSerializedObject = isInstanceMethod;
			this.includeNone = includeNone;

			var bindingFlags = isInstanceMethod 
				? BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
					: BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			this.methodInfo = this.keyType.GetMethod( methodName, bindingFlags );

			// Walks up the base types until the method is found. This reassigns keyType, so
			// afterwards it holds the type where the method was found, for example Base when
			// Derived inherits it, or null if nothing matched.
			while( this.methodInfo == null ) {
				keyType = keyType.BaseType;
				if ( null == keyType ) {
					break;
				}

				this.methodInfo = this.keyType.GetMethod( methodName, bindingFlags );
			}
			
			if ( null == this.methodInfo ) {
                // The message uses the original type parameter because keyType is null by this
                // point.
                LogMon.LogError("KeySelectionAttribute.KeySelectionAttribute() error : can't find method(" + methodName + ") at type(" + type.ToString() + ") !!!");
            }
		}
	}
}
