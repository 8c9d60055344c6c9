// Stand-in for Unity's UnityEngine.Physics: the physics queries, against the colliders of the
// active game objects in the scenes (enabled ones, on a layer in the mask), as each collider
// answers a ray (see Collider). Without a mask a cast skips the Ignore Raycast layer, as Unity's
// does.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		/// <summary>Every layer but Ignore Raycast.</summary>
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		/// <summary>The nearest hit.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
			{
				if (!found || hit.distance < hitInfo.distance)
					hitInfo = hit;
				found = true;
			}
			return found;
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
		}

		/// <summary>Every collider the ray hits within maxDistance, in no particular order.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Object o in UnityPlayer.EnumerateObjects(typeof(Collider), false))
			{
				Collider collider = (Collider)o;
				RaycastHit hit;
				if ((layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Raycast(ray, out hit, maxDistance))
					hits.Add(hit);
			}
			return hits.ToArray();
		}
	}
}
