// Stand-in for Unity's UnityEngine.SkinnedMeshRenderer: a renderer of a mesh deformed by bones;
// it keeps its mesh, bones and root bone, and its bounds come from the mesh.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		Transform[] mBones = new Transform[0];

		public Mesh sharedMesh { get; set; }

		public Transform[] bones
		{
			get { return (Transform[])mBones.Clone(); }
			set { mBones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
		}

		public Transform rootBone { get; set; }

		internal override Mesh boundsMesh
		{
			get { return sharedMesh; }
		}
	}
}
