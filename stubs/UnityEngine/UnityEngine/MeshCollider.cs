// Stand-in for Unity's UnityEngine.MeshCollider: a collider of the shape of a mesh, taken here as
// the box of the mesh's bounds (no collider without a mesh).
namespace UnityEngine
{
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public override Bounds bounds
		{
			get { return sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds; }
		}

		internal override bool Intersect(Ray ray, out float distance)
		{
			distance = 0f;
			return sharedMesh != null && IntersectBox(ray, sharedMesh.bounds, out distance);
		}
	}
}
