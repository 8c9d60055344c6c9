// Stand-in for Unity's UnityEngine.TerrainCollider: a collider of the shape of a terrain.
namespace UnityEngine
{
	public sealed class TerrainCollider : Collider
	{
	}
}
