// Stand-in for MeshBaker's MB2_TextureBakeResults: the asset a texture bake leaves, with the
// material that uses the baked atlas. Nothing is baked in this player: it only holds the material.
using UnityEngine;

public class MB2_TextureBakeResults : ScriptableObject
{
	public Material resultMaterial;
}
