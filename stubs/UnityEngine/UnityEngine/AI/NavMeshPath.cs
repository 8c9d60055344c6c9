// Stand-in for Unity's UnityEngine.AI.NavMeshPath: the corners of a path over the navigation
// mesh and whether it reaches its end.
namespace UnityEngine.AI
{
	public sealed class NavMeshPath
	{
		Vector3[] mCorners = new Vector3[0];

		public NavMeshPath()
		{
			status = NavMeshPathStatus.PathInvalid;
		}

		public NavMeshPathStatus status { get; internal set; }

		internal void Set(Vector3[] corners, NavMeshPathStatus pathStatus)
		{
			mCorners = corners;
			status = pathStatus;
		}

		/// <summary>Copies as many corners as fit into results and returns how many it copied.</summary>
		public int GetCornersNonAlloc(Vector3[] results)
		{
			int count = System.Math.Min(results.Length, mCorners.Length);
			System.Array.Copy(mCorners, results, count);
			return count;
		}

		public void ClearCorners()
		{
			Set(new Vector3[0], NavMeshPathStatus.PathInvalid);
		}
	}
}
