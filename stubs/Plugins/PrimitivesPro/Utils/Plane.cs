// Stand-in for PrimitivesPro's PrimitivesPro.Utils.Plane: a plane by its normal and a point on it,
// as MeshCutter.Cut takes it.
using UnityEngine;

namespace PrimitivesPro.Utils
{
	public class Plane
	{
		private readonly Vector3 mNormal;
		/// <summary>The plane holds the points p with Dot(mNormal, p) + mDistance = 0.</summary>
		private readonly float mDistance;

		public Plane(Vector3 normal, Vector3 point)
		{
			mNormal = normal.normalized;
			mDistance = -Vector3.Dot(mNormal, point);
		}
	}
}
