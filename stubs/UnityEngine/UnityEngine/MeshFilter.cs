// Stand-in for Unity's UnityEngine.MeshFilter: holds the mesh that a MeshRenderer on the same
// game object shows.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}
