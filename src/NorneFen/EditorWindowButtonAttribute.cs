using UnityEngine;

namespace NorneFen
{
	public class EditorWindowButtonAttribute : PropertyAttribute {

		public bool useExisting = true;

		/// <summary>
		/// useExisting defaults to true.
		/// </summary>
		public EditorWindowButtonAttribute( bool useExisting=true ) {
			this.useExisting = useExisting;
		}
	}
}
