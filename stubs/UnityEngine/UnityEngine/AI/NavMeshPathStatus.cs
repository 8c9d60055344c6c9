// Stand-in for Unity's UnityEngine.AI.NavMeshPathStatus: whether a path reaches its end.
namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathInvalid = 2,
	}
}
