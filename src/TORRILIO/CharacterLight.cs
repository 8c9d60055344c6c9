/*
 * Each frame, puts the light at offsetRelative in its parent's space, then adds offsetAbsolute
 * converted into the light's local frame and scaled back to that vector's length.
 */
#region using

using UnityEngine;

#endregion using

namespace TORRILIO
{
	public class CharacterLight : MonoBehaviour
	{
		public Transform characterLight;
		public Transform character;
		public Vector3 offsetRelative = new Vector3(0f, 3f, 1f);
		public Vector3 offsetAbsolute = new Vector3(0f, 0f, -1f);

		void Awake()
		{
		}

		void Update()
		{
			characterLight.localPosition = offsetRelative;
			characterLight.localPosition += characterLight.InverseTransformDirection(offsetAbsolute).normalized * offsetAbsolute.magnitude;
		}
	}
}
