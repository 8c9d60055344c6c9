// Stand-in for Unity's UnityEngine.RaycastHit: where a physics ray hit a collider, and how far
// along the ray.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }

		public float distance { get; set; }

		public Collider collider { get; internal set; }
	}
}
