using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Marker with no data; only its presence on a field matters.
	/// </summary>
	public class GuidAttribute : PropertyAttribute {

		public GuidAttribute() {
		}
	}
}
