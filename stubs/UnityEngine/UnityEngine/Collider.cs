// Stand-in for Unity's UnityEngine.Collider: a shape for physics on a game object, placed by its
// transform's world position, rotation and scale. There is no physics simulation: a collider
// answers its world bounds and rays cast at it (Physics casts and Collider.Raycast), an enabled
// collider on an active object only, and hit only from outside, as Unity's are; no collision or
// trigger message is sent. The shapes are its subclasses; this base has none and is never hit.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>The box around the shape in world space.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		/// <summary>Casts the ray against this collider alone.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			float distance;
			if (!enabled || !gameObject.activeInHierarchy || !Intersect(ray, out distance) || distance > maxDistance)
				return false;

			hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = this };
			return true;
		}

		/// <summary>The distance along the ray to where it enters the shape.</summary>
		internal virtual bool Intersect(Ray ray, out float distance)
		{
			distance = 0f;
			return false;
		}

		/// <summary>The world bounds of a box in the object's own space.</summary>
		internal Bounds WorldBounds(Bounds local)
		{
			Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
				world.Encapsulate(transform.TransformPoint(corner));
			}
			return world;
		}

		/// <summary>Where the ray enters a box in the object's own space, in world distance.</summary>
		internal bool IntersectBox(Ray ray, Bounds local, out float distance)
		{
			// In the object's space a world unit along the ray is this step, so the ray's
			// parameter stays a world distance.
			Vector3 origin = transform.InverseTransformPoint(ray.origin);
			Vector3 step = transform.InverseTransformVector(ray.direction);
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(step[axis]) < 1e-8f)
				{
					if (origin[axis] < local.min[axis] || origin[axis] > local.max[axis])
						enter = float.PositiveInfinity;
					continue;
				}

				float a = (local.min[axis] - origin[axis]) / step[axis];
				float b = (local.max[axis] - origin[axis]) / step[axis];
				enter = Mathf.Max(enter, Mathf.Min(a, b));
				exit = Mathf.Min(exit, Mathf.Max(a, b));
			}

			distance = enter;
			return enter >= 0f && enter <= exit;
		}

		/// <summary>Where the ray enters a sphere in world space.</summary>
		internal static bool IntersectSphere(Ray ray, Vector3 center, float radius, out float distance)
		{
			Vector3 toOrigin = ray.origin - center;
			float b = Vector3.Dot(toOrigin, ray.direction);
			float c = toOrigin.sqrMagnitude - radius * radius;
			float discriminant = b * b - c;
			distance = -b - Mathf.Sqrt(Mathf.Max(0f, discriminant));
			return c >= 0f && discriminant >= 0f && distance >= 0f;
		}
	}
}
