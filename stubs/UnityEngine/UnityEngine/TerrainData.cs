// Stand-in for Unity's UnityEngine.TerrainData: the height map asset of a Terrain. It keeps the
// height map's resolution and the terrain's size; the heights are all 0, a flat terrain, as the
// stand-in imports no terrain.
using System;

namespace UnityEngine
{
	public sealed class TerrainData : Object
	{
		public TerrainData()
		{
			UnityPlayer.Register(this);
		}

		/// <summary>Samples along each side of the height map.</summary>
		public int heightmapResolution { get; set; } = 33;

		/// <summary>Width, greatest height and length of the terrain, in world units.</summary>
		public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

		/// <summary>The heights (0 to 1 of size.y) of a block of the height map, indexed [y, x].</summary>
		public float[,] GetHeights(int xBase, int yBase, int width, int height)
		{
			if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > heightmapResolution || yBase + height > heightmapResolution)
				throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
			return new float[height, width];
		}
	}
}
