// Stand-in for Unity's UnityEngine.DepthTextureMode: the depth textures a camera produces, as
// flags with Unity's numbers.
using System;

namespace UnityEngine
{
	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		DepthNormals = 2,
	}
}
