// Stand-in for Unity's UnityEngine.WaitForSeconds: a coroutine that yields it resumes once the
// given scaled time has passed.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
