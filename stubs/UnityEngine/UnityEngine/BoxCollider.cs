// Stand-in for Unity's UnityEngine.BoxCollider: a box collider of a centre and size, in the game
// object's own space.
namespace UnityEngine
{
	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;
	}
}
