// Stand-in for Unity's UnityEngine.MeshCollider: a collider of the shape of a mesh.
namespace UnityEngine
{
	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}
}
