// Stand-in for Unity's UnityEngine.AI.NavMesh: the navigation mesh queries. The stand-in bakes no
// mesh: the walkable ground is the top faces of the colliders of the active game objects marked
// static (GameObject.isStatic, as Unity bakes its mesh from static objects): the top of each
// enabled collider's world bounds, a level rectangle. Content makes a floor walkable in one
// line, floor.isStatic = true, on an object with a BoxCollider. A point is on the ground when the
// ground lies within 1 unit of it. SamplePosition finds the nearest point of the ground within
// maxDistance; a path is the straight line between the points of the ground nearest its ends,
// when both ends are on the ground; Raycast tells where a straight line, seen from above, leaves
// the ground. There are no areas: an area mask of 0 allows none, and finds nothing.
using System.Collections.Generic;

namespace UnityEngine.AI
{
	public static class NavMesh
	{
		public const int AllAreas = -1;

		/// <summary>How far from the ground a point may lie and still be on it.</summary>
		const float kOnGround = 1f;

		/// <summary>The world bounds of the static objects' colliders: their tops are the ground.</summary>
		static List<Bounds> Faces()
		{
			List<Bounds> faces = new List<Bounds>();
			foreach (Object o in UnityPlayer.EnumerateObjects(typeof(Collider), false))
			{
				Collider collider = (Collider)o;
				Bounds b = collider.bounds;
				if (collider.enabled && collider.gameObject.isStatic && b.size.x > 0f && b.size.z > 0f)
					faces.Add(b);
			}
			return faces;
		}

		/// <summary>The point of the ground nearest to the position, if it lies within maxDistance.</summary>
		static bool Sample(Vector3 position, float maxDistance, out Vector3 nearest)
		{
			nearest = position;
			float best = float.PositiveInfinity;
			foreach (Bounds face in Faces())
			{
				Vector3 p = new Vector3(Mathf.Clamp(position.x, face.min.x, face.max.x), face.max.y, Mathf.Clamp(position.z, face.min.z, face.max.z));
				if ((p - position).magnitude < best)
				{
					best = (p - position).magnitude;
					nearest = p;
				}
			}
			return best <= maxDistance;
		}

		/// <summary>The point of the ground under or over the position, within 1 unit of it.</summary>
		internal static bool OnGround(Vector3 position, out Vector3 ground)
		{
			return Sample(position, kOnGround, out ground);
		}

		/// <summary>The nearest point of the ground, however far.</summary>
		internal static bool Nearest(Vector3 position, out Vector3 ground)
		{
			return Sample(position, float.PositiveInfinity, out ground);
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			Vector3 start, end;
			if (areaMask == 0 || !OnGround(sourcePosition, out start) || !OnGround(targetPosition, out end))
			{
				path.ClearCorners();
				return false;
			}

			path.Set(new[] { start, end }, NavMeshPathStatus.PathComplete);
			return true;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			Vector3 point;
			if (areaMask == 0 || !Sample(sourcePosition, maxDistance, out point))
			{
				hit = new NavMeshHit { position = Vector3.positiveInfinity, distance = float.PositiveInfinity };
				return false;
			}

			hit = new NavMeshHit { position = point, distance = Vector3.Distance(sourcePosition, point), hit = true };
			return true;
		}

		/// <summary>
		/// True when the straight line from the source leaves the ground (seen from above) before
		/// the target: the hit is where it leaves. Otherwise the hit is the target.
		/// </summary>
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			float reached = areaMask == 0 ? 0f : Reach(sourcePosition, targetPosition);
			Vector3 end = Vector3.Lerp(sourcePosition, targetPosition, reached);
			hit = new NavMeshHit { position = end, distance = Vector3.Distance(sourcePosition, end), hit = reached < 1f };
			return reached < 1f;
		}

		/// <summary>How far, from 0 to 1, the line from a to b stays over the ground's faces from its start.</summary>
		static float Reach(Vector3 a, Vector3 b)
		{
			List<Bounds> faces = Faces();
			float reached = 0f;
			bool further = true;
			while (further && reached < 1f)
			{
				further = false;
				foreach (Bounds face in faces)
				{
					float enter = 0f, exit = 1f;
					for (int axis = 0; axis < 3; axis += 2)
					{
						float d = b[axis] - a[axis];
						if (Mathf.Abs(d) < 1e-8f)
						{
							if (a[axis] < face.min[axis] || a[axis] > face.max[axis])
								exit = -1f;
							continue;
						}

						float t0 = (face.min[axis] - a[axis]) / d, t1 = (face.max[axis] - a[axis]) / d;
						enter = Mathf.Max(enter, Mathf.Min(t0, t1));
						exit = Mathf.Min(exit, Mathf.Max(t0, t1));
					}

					if (enter <= reached + 1e-6f && exit > reached)
					{
						reached = exit;
						further = true;
					}
				}
			}
			return reached;
		}
	}
}
