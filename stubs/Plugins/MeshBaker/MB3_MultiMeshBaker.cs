// Stand-in for MeshBaker's MB3_MultiMeshBaker: the component that combines the meshes of the
// objects to combine into as few meshes as it takes. Nothing is combined in this player: it holds
// its combiner's settings and the objects to combine.
using System.Collections.Generic;
using UnityEngine;
using DigitalOpus.MB.Core;

public class MB3_MultiMeshBaker : MonoBehaviour
{
	/// <summary>Whether the objects to combine are taken from the texture baker on the same object instead of this list.</summary>
	public bool useObjsToMeshFromTexBaker = true;
	public MB3_MultiMeshCombiner meshCombiner = new MB3_MultiMeshCombiner();
	[SerializeField]
	private List<GameObject> mObjsToMesh = new List<GameObject>();

	/// <summary>The objects whose meshes are combined; callers fill the list itself.</summary>
	public List<GameObject> GetObjectsToCombine()
	{
		return mObjsToMesh;
	}
}
