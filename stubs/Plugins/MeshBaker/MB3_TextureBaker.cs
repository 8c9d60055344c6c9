// Stand-in for MeshBaker's MB3_TextureBaker: the component that packs the textures of the objects
// to combine into one atlas. Nothing is baked in this player: it holds its settings, the objects
// to combine and the results it is given.
using System.Collections.Generic;
using UnityEngine;
using DigitalOpus.MB.Core;

public class MB3_TextureBaker : MonoBehaviour
{
	public int maxTilingBakeSize = 1024;
	public MB2_PackingAlgorithmEnum packingAlgorithm = MB2_PackingAlgorithmEnum.MeshBakerTexturePacker;
	public int atlasPadding = 1;
	public MB2_TextureBakeResults textureBakeResults;
	public Material resultMaterial;
	[SerializeField]
	private List<GameObject> mObjsToMesh = new List<GameObject>();

	/// <summary>The objects whose textures go into the atlas; callers fill the list itself.</summary>
	public List<GameObject> GetObjectsToCombine()
	{
		return mObjsToMesh;
	}
}
