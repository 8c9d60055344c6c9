// Stand-in for Unity's UnityEngine.YieldInstruction: the base of what a coroutine yields to wait.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
