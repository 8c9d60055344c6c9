using UnityEngine;

namespace NorneFen
{
	public static class Dynamics
	{
		/// <summary>
		/// Moves from toward to as a damped spring would over deltaTime: the larger strength, the
		/// faster; the step does not depend on the frame rate.
		/// </summary>
		public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
		{
			float t = 1f - Mathf.Exp(-strength * deltaTime);
			return from + (to - from) * t;
		}
	}
}
