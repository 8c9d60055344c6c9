/*
 * Copies the first showCount UV coordinates of the mesh's first and second UV channels into lists
 * shown in the inspector. It uses this object's mesh filter when none is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;

namespace TORRILIO
{
	public class UVViewer : MonoBehaviour
	{
		public MeshFilter meshFilter;

		[EditorButton ("ShowUVs")]
		public bool showUVs;

		public int showCount = 10;
		public List< Vector2 > uvs = new List<Vector2> ();
		public List< Vector2 > uv2s = new List<Vector2> ();

		public void ShowUVs ()
		{
			if (!meshFilter)
				meshFilter = GetComponent< MeshFilter > ();
			
			if (!meshFilter || !meshFilter.sharedMesh)
				return;
			
			// Both lists are cleared first, so each press shows only the current mesh.
			uvs.Clear ();
			uv2s.Clear ();

			// Stops at the shorter of showCount and the channel length, e.g. 10 and 4 vertices
			// give 4 entries; an empty second channel leaves uv2s empty.
			for (int i = 0; i < showCount && i < meshFilter.sharedMesh.uv.Length; ++i)
				uvs.Add (meshFilter.sharedMesh.uv[i]);

			for (int i = 0; i < showCount && i < meshFilter.sharedMesh.uv2.Length; ++i)
				uv2s.Add (meshFilter.sharedMesh.uv2[i]);
		}
	}
}
