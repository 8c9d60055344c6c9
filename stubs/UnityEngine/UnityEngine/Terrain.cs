// Stand-in for Unity's UnityEngine.Terrain: the terrain renderer of a game object; it keeps its
// data asset.
namespace UnityEngine
{
	public sealed class Terrain : Behaviour
	{
		public TerrainData terrainData { get; set; }
	}
}
