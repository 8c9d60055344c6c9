// Stand-in for Unity's UnityEngine.Collider: a shape for physics on a game object. There is no
// physics simulation: the collider keeps its settings, a ray never hits it and no collision or
// trigger message is sent.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>Casts the ray against this collider alone; physics casts find nothing here.</summary>
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
