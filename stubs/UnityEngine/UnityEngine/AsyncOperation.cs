// Stand-in for Unity's UnityEngine.AsyncOperation: work that ends on a later frame; a coroutine
// that yields it waits until isDone.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		bool mIsDone;

		public bool isDone { get { return mIsDone; } }

		public float progress { get { return mIsDone ? 1f : mProgress; } }

		internal float mProgress;

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			if (mIsDone)
				return;

			mIsDone = true;
			mProgress = 1f;
			if (completed != null)
				completed(this);
		}
	}
}
