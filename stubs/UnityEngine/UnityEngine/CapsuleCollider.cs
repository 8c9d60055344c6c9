// Stand-in for Unity's UnityEngine.CapsuleCollider: an upright capsule collider of a centre,
// radius and height, in the game object's own space.
namespace UnityEngine
{
	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;
	}
}
