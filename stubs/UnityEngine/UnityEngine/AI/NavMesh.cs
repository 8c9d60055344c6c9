// Stand-in for Unity's UnityEngine.AI.NavMesh: the navigation mesh queries. The stand-in has no
// baked mesh: the ground is taken as walkable everywhere, in every area, so a path is the
// straight line between its ends, a sampled point is the point itself and a straight move never
// leaves the mesh. An area mask of 0 allows no area, and finds nothing.
namespace UnityEngine.AI
{
	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			if (areaMask == 0)
			{
				path.ClearCorners();
				return false;
			}

			path.Set(new[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
			return true;
		}

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			if (areaMask == 0)
			{
				hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
				return false;
			}

			hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
			return true;
		}

		/// <summary>True when the line leaves the mesh, which it never does: the hit is the target.</summary>
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition), hit = false };
			return false;
		}
	}
}
