// Stand-in for Unity's UnityEngine.SphereCollider: a sphere collider of a centre and radius, in
// the game object's own space.
namespace UnityEngine
{
	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;
	}
}
