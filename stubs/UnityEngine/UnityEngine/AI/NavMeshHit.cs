// Stand-in for Unity's UnityEngine.AI.NavMeshHit: the point a navigation mesh query found.
namespace UnityEngine.AI
{
	public struct NavMeshHit
	{
		public Vector3 position { get; set; }

		/// <summary>From the point asked about to the point found.</summary>
		public float distance { get; set; }

		public bool hit { get; set; }
	}
}
