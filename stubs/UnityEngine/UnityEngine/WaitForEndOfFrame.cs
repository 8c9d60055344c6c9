// Stand-in for Unity's UnityEngine.WaitForEndOfFrame: resumes at the end of the current frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
