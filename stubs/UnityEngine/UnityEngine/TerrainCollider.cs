// Stand-in for Unity's UnityEngine.TerrainCollider: a collider of the shape of a terrain. The
// stand-in imports no terrain: it has no shape, so casts never hit it and it is no walkable
// ground.
namespace UnityEngine
{
	public sealed class TerrainCollider : Collider
	{
	}
}
