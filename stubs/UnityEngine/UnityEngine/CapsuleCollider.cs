// Stand-in for Unity's UnityEngine.CapsuleCollider: an upright capsule collider of a centre,
// radius and height, in the game object's own space, along its up axis; in the world its
// radius grows with the larger scale of the x and z axes and its height with the y scale.
namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		/// <summary>The centres of the two end spheres in world space, and their radius.</summary>
		void GetWorldShape(out Vector3 bottom, out Vector3 top, out float worldRadius)
		{
			Vector3 s = transform.lossyScale;
			worldRadius = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
			float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - worldRadius);
			Vector3 c = transform.TransformPoint(center);
			bottom = c - transform.up * half;
			top = c + transform.up * half;
		}

		public override Bounds bounds
		{
			get
			{
				Vector3 bottom, top;
				float r;
				GetWorldShape(out bottom, out top, out r);
				Bounds b = new Bounds(bottom, Vector3.one * 2f * r);
				b.Encapsulate(new Bounds(top, Vector3.one * 2f * r));
				return b;
			}
		}

		/// <summary>The nearest entry into the side between the end spheres or into either of them.</summary>
		internal override bool Intersect(Ray ray, out float distance)
		{
			Vector3 bottom, top;
			float r;
			GetWorldShape(out bottom, out top, out r);
			Vector3 axis = top - bottom;
			float length = axis.magnitude;
			distance = float.PositiveInfinity;
			float d;
			if (IntersectSphere(ray, bottom, r, out d))
				distance = d;
			if (IntersectSphere(ray, top, r, out d))
				distance = Mathf.Min(distance, d);

			if (length > 0f)
			{
				axis /= length;
				Vector3 m = ray.origin - bottom - axis * Vector3.Dot(ray.origin - bottom, axis);
				Vector3 n = ray.direction - axis * Vector3.Dot(ray.direction, axis);
				float a = n.sqrMagnitude, b = Vector3.Dot(m, n), c = m.sqrMagnitude - r * r;
				float along = Vector3.Dot(ray.origin - bottom, axis);
				if (c < 0f && along >= 0f && along <= length)
					return false;

				if (a > 1e-12f && b * b - a * c >= 0f)
				{
					d = (-b - Mathf.Sqrt(b * b - a * c)) / a;
					along = Vector3.Dot(ray.GetPoint(d) - bottom, axis);
					if (d >= 0f && along >= 0f && along <= length)
						distance = Mathf.Min(distance, d);
				}
			}
			return !float.IsPositiveInfinity(distance);
		}
	}
}
