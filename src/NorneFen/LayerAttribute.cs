/*
 * Marker attribute with no settings or state.
 */
using UnityEngine;

namespace NorneFen
{
	public class LayerAttribute : PropertyAttribute {

		public  LayerAttribute() {
		}
	}
}
