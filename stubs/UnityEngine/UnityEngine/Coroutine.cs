// Stand-in for Unity's UnityEngine.Coroutine: a running coroutine, which another coroutine can
// yield to wait for its end.
using System.Collections;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string methodName;
		internal bool finished;

		/// <summary>What the coroutine last yielded, and waits on.</summary>
		internal object waitingOn;
		internal float resumeTime;
		internal Coroutine parent;
		internal int stepFrame;

		internal Coroutine()
		{
		}
	}
}
