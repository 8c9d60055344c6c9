// Stand-in for Unity's UnityEngine.WaitForFixedUpdate: resumes on the next frame, the player
// running one fixed step a frame.
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
