// Stand-in for Unity's UnityEngine.MeshRenderer: draws the mesh of the MeshFilter on its game
// object; its bounds come from that mesh.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
		internal override Mesh boundsMesh
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				return filter != null ? filter.sharedMesh : null;
			}
		}
	}
}
