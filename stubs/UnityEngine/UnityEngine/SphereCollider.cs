// Stand-in for Unity's UnityEngine.SphereCollider: a sphere collider of a centre and radius, in
// the game object's own space; in the world its radius grows with the largest scale of the
// transform's axes, as Unity's does.
namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		float worldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * worldRadius); }
		}

		internal override bool Intersect(Ray ray, out float distance)
		{
			return IntersectSphere(ray, transform.TransformPoint(center), worldRadius, out distance);
		}
	}
}
