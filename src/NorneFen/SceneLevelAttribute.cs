/*
 * Marker attribute that carries no settings or state of its own.
 */
using UnityEngine;

namespace NorneFen
{
	public class SceneLevelAttribute : PropertyAttribute {

		public SceneLevelAttribute() {
		}
	}
}
