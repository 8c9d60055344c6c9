// Stand-in for MeshBaker's DigitalOpus.MB.Core.MB3_MultiMeshCombiner: the settings by which a
// MB3_MultiMeshBaker combines meshes: the lightmap UVs, and whether tangents and vertex colours
// are kept. Nothing is combined in this player.
using System;

namespace DigitalOpus.MB.Core
{
	[Serializable]
	public class MB3_MultiMeshCombiner
	{
		public MB2_LightmapOptions lightmapOption = MB2_LightmapOptions.ignore_UV2;
		public bool doTan = true;
		public bool doCol = false;
	}
}
