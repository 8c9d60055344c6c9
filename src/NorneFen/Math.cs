using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Distances on one plane of the world.
	/// </summary>
	public static class Math
	{
		/// <summary>
		/// The distance on the ground plane, the height left out.
		/// </summary>
		public static float DistanceXZ(Vector3 a, Vector3 b)
		{
			return DistanceXZ(a - b);
		}

		/// <summary>
		/// The length of the vector on the ground plane.
		/// </summary>
		public static float DistanceXZ(Vector3 delta)
		{
			return Mathf.Sqrt(delta.x * delta.x + delta.z * delta.z);
		}

		/// <summary>
		/// The distance on the screen plane, the depth left out.
		/// </summary>
		public static float DistanceXY(Vector3 a, Vector3 b)
		{
			float x = a.x - b.x;
			float y = a.y - b.y;
			return Mathf.Sqrt(x * x + y * y);
		}
	}
}
