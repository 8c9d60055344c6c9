/*
 * Attribute giving a list field its line count and the name of a draw method.
 */
using UnityEngine;

namespace NorneFen
{
	public class CustomListAttribute : PropertyAttribute {

		public int lineCount;
		public string drawMethod;

		public CustomListAttribute(int lineCount, string drawMethod) {
			this.lineCount = lineCount;
			this.drawMethod = drawMethod;
		}
	}
}
