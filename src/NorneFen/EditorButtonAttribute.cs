/*
 * Attribute that turns a field into a button calling a named method, with captions for the field's
 * plain and toggled states. DrawAdminButtons scans an object's public instance fields for this
 * attribute and draws a button for each one with showAdmin set. A click invokes the method by name
 * through FastInvoker.
 */
using UnityEngine;
using System.Reflection;
using NorneFen.Util;

namespace NorneFen
{
	public class EditorButtonAttribute : PropertyAttribute {

		public float buttonHeight;
		public readonly string methodName;
		public bool hideEditMode;
		public bool showAdmin = true;
		public bool showLabel = true;
		public string captionDefault = string.Empty;
		public string captionToggled = string.Empty;
		public string parentMember;
		public int order;

		/// <summary>
		/// A button that names no method of its own.
		/// </summary>
		public EditorButtonAttribute() {
		}

		/// <summary>
		/// Both captions start out as the method name.
		/// </summary>
		public EditorButtonAttribute( string methodName, bool hideEditMode ) {

			this.methodName = methodName;
			this.captionDefault = methodName;
			this.captionToggled = methodName;
			this.hideEditMode = hideEditMode;

		}

		public EditorButtonAttribute( string methodName, string captionDefault="", string captionToggled="", bool hideEditMode=false, float buttonHeight=0, bool showLabel=true, bool showAdmin=true ) {

			this.methodName = methodName;
			this.captionDefault = string.IsNullOrEmpty( captionDefault ) ? methodName : captionDefault;
			// The fallback is the captionDefault argument, not the resolved field. For example,
			// with methodName "Run" and both captions empty, captionToggled stays empty and
			// GetCaption(true) falls back to "Run".
			this.captionToggled = string.IsNullOrEmpty( captionToggled ) ? captionDefault : captionToggled;
			this.hideEditMode = hideEditMode;
			this.buttonHeight = buttonHeight;
			this.showLabel = showLabel;
			this.showAdmin = showAdmin;
		}

		public static void DrawAdminButtons(object obj)
		{
			var fieldInfos = obj.GetType().GetFields( BindingFlags.Instance | BindingFlags.Public );
			foreach( var field in fieldInfos ) {

				var buttonAttributes = field.GetCustomAttributes(typeof(EditorButtonAttribute), true);
				if ((buttonAttributes == null) || (buttonAttributes.Length == 0)) {
					continue;
				}

				// Only the first matching attribute on a field is used.
				var buttonAttribute = buttonAttributes[0] as EditorButtonAttribute;
				if ( !buttonAttribute.showAdmin ) {
					continue;
				}

				// A bool field whose value is true shows the toggled caption; a field of any other
				// type shows the default caption.
				var toggled = false;
				if ( field.FieldType == typeof(bool) ) {
					if ( (bool)field.GetValue(obj) ) {
						toggled = true;
					}
				}
				if ( UnityGUI.Button(buttonAttribute.GetCaption(toggled)) ) {
					FastInvoker.Invoke( obj, buttonAttribute.methodName, null );
				}
			}
		}

		public string GetCaption( bool showToggled )
		{
			var result = showToggled ? captionToggled : captionDefault;
			if ( string.IsNullOrEmpty( result ) ) {
				result = methodName;
			}
			return result;
		}
	}
}
