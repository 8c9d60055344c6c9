// Stand-in for Unity's UnityEngine.Bounds: an axis-aligned box, kept as its center and extents (half its size).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		public Vector3 center;
		/// <summary>Half the size.</summary>
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.extents = size * 0.5f;
		}

		#region Derived values

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		/// <summary>Setting it keeps max.</summary>
		public Vector3 min
		{
			get { return center - extents; }
			set { SetMinMax(value, max); }
		}

		/// <summary>Setting it keeps min.</summary>
		public Vector3 max
		{
			get { return center + extents; }
			set { SetMinMax(min, value); }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			extents = (max - min) * 0.5f;
			center = min + extents;
		}

		#endregion

		#region Growing

		/// <summary>Grows the box to include the point.</summary>
		public void Encapsulate(Vector3 point)
		{
			SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
		}

		/// <summary>Grows the box to include the other box.</summary>
		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.center - bounds.extents);
			Encapsulate(bounds.center + bounds.extents);
		}

		/// <summary>Adds amount to the size on every axis.</summary>
		public void Expand(float amount)
		{
			amount *= 0.5f;
			extents += new Vector3(amount, amount, amount);
		}

		public void Expand(Vector3 amount)
		{
			extents += amount * 0.5f;
		}

		#endregion

		#region Tests

		/// <summary>True for points inside or on the box.</summary>
		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x
				&& point.y >= lo.y && point.y <= hi.y
				&& point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			Vector3 otherLo = bounds.min;
			Vector3 otherHi = bounds.max;
			return lo.x <= otherHi.x && hi.x >= otherLo.x
				&& lo.y <= otherHi.y && hi.y >= otherLo.y
				&& lo.z <= otherHi.z && hi.z >= otherLo.z;
		}

		/// <summary>The point of the box nearest to point (point itself when inside).</summary>
		public Vector3 ClosestPoint(Vector3 point)
		{
			return Vector3.Min(Vector3.Max(point, min), max);
		}

		/// <summary>The squared distance from point to the box (0 inside).</summary>
		public float SqrDistance(Vector3 point)
		{
			return (ClosestPoint(point) - point).sqrMagnitude;
		}

		public bool IntersectRay(Ray ray)
		{
			float distance;
			return IntersectRay(ray, out distance);
		}

		/// <summary>
		/// Whether the ray's half line meets the box; distance is where it enters the box along the ray,
		/// negative when the ray starts inside.
		/// </summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 origin = ray.origin;
			Vector3 direction = ray.direction;
			Vector3 lo = min;
			Vector3 hi = max;
			double enter = double.NegativeInfinity;
			double exit = double.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				double o = origin[axis];
				double d = direction[axis];
				if (Math.Abs(d) < 1e-12)
				{
					// Parallel to this slab: it must already lie within it.
					if (o < lo[axis] || o > hi[axis])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				double t1 = (lo[axis] - o) / d;
				double t2 = (hi[axis] - o) / d;
				if (t1 > t2)
				{
					double swap = t1;
					t1 = t2;
					t2 = swap;
				}
				enter = Math.Max(enter, t1);
				exit = Math.Min(exit, t2);
			}
			if (enter > exit || exit < 0.0)
			{
				distance = 0f;
				return false;
			}
			distance = (float)enter;
			return true;
		}

		#endregion

		#region Operators and object

		/// <summary>Approximate, as Vector3's ==.</summary>
		public static bool operator ==(Bounds lhs, Bounds rhs)
		{
			return lhs.center == rhs.center && lhs.extents == rhs.extents;
		}

		public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

		public override bool Equals(object other)
		{
			return other is Bounds && Equals((Bounds)other);
		}

		public bool Equals(Bounds other)
		{
			return center.Equals(other.center) && extents.Equals(other.extents);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(center, extents);
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", center.ToString(format), extents.ToString(format));
		}

		#endregion
	}
}
