/*
 * Component that holds a target folder, a name and an asset reference, with two inspector buttons
 * named SaveAsset and FindAsset; FindAsset fills the asset from a mesh on this object.
 */
using UnityEngine;

namespace NorneFen
{
	public class AssetCreator : MonoBehaviour
	{
		public Object assetFolder = null;
		public string assetName;
		public Object asset = null;


		[EditorButton("SaveAsset", "", "", false, 0f, true, true)]
		public bool saveAsset = false;

		[EditorButton("FindAsset", "", "", false, 0f, true, true)]
		public bool findAsset = false;

		public virtual void FindAsset ()
		{
			// An asset already set is kept. Otherwise a MeshFilter's mesh takes priority over a
			// SkinnedMeshRenderer's, and with neither the asset stays null.
			if (asset) return;

			//mesh
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			if (meshFilter)
			{
				asset = meshFilter.sharedMesh;
				return;
			}

			SkinnedMeshRenderer skinnedMesh = GetComponent<SkinnedMeshRenderer>();
			if (skinnedMesh)
			{
				asset = skinnedMesh.sharedMesh;
				return;
			}
		}
	}
}
