// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0>: an event with one argument whose
// listeners, added with AddListener, Invoke calls in the order they were added. A listener added
// or removed while Invoke runs takes effect from the next Invoke. The inspector's persistent
// listeners have no stand-in: scenes are built in code, so every listener comes from AddListener.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0>
	{
		// Listeners added at run time are not serialized data, so a copy made by Instantiate
		// starts without them, as in Unity.
		[NonSerialized]
		List<UnityAction<T0>> mCalls;
		[NonSerialized]
		UnityAction<T0>[] mSnapshot;

		public void AddListener(UnityAction<T0> call)
		{
			if (call == null)
			{
				return;
			}
			if (mCalls == null)
			{
				mCalls = new List<UnityAction<T0>>();
			}
			mCalls.Add(call);
			mSnapshot = null;
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			if (mCalls == null || call == null)
			{
				return;
			}
			if (mCalls.RemoveAll(c => c.Equals(call)) > 0)
			{
				mSnapshot = null;
			}
		}

		public void RemoveAllListeners()
		{
			if (mCalls == null)
			{
				return;
			}
			mCalls.Clear();
			mSnapshot = null;
		}

		public void Invoke(T0 arg0)
		{
			if (mCalls == null || mCalls.Count == 0)
			{
				return;
			}
			if (mSnapshot == null)
			{
				mSnapshot = mCalls.ToArray();
			}
			UnityAction<T0>[] calls = mSnapshot;
			for (int i = 0; i < calls.Length; i++)
			{
				calls[i](arg0);
			}
		}
	}
}
