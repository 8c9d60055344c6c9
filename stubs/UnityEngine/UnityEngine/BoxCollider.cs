// Stand-in for Unity's UnityEngine.BoxCollider: a box collider of a centre and size, in the game
// object's own space.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get { return WorldBounds(new Bounds(center, size)); }
		}

		internal override bool Intersect(Ray ray, out float distance)
		{
			return IntersectBox(ray, new Bounds(center, size), out distance);
		}
	}
}
