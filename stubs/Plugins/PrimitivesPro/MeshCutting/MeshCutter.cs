// Stand-in for PrimitivesPro's PrimitivesPro.MeshCutting.MeshCutter: cuts a mesh in two along a
// plane. Meshes are plain holders in this player and nothing is cut: both halves come back null,
// so the caller keeps the mesh whole.
using UnityEngine;

namespace PrimitivesPro.MeshCutting
{
	public class MeshCutter
	{
		/// <summary>
		/// Cuts the mesh (placed by meshTransform) along the plane into the part in front of it and
		/// the part behind, closing the holes when asked; crossSection maps the cap's UVs.
		/// </summary>
		public void Cut(Mesh mesh, Transform meshTransform, PrimitivesPro.Utils.Plane plane, bool triangulateHoles, Vector4 crossSection, out Mesh mesh0, out Mesh mesh1)
		{
			mesh0 = null;
			mesh1 = null;
		}
	}
}
