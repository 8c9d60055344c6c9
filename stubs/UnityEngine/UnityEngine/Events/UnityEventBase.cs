// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listener bookkeeping that UnityEvent
// and UnityEvent<T0..T3> share. Listeners are called in the order they were added; one added or
// removed while Invoke runs takes effect from the next Invoke. The inspector's persistent
// listeners have no stand-in: scenes are built in code, so every listener comes from AddListener.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		// Listeners added at run time are not serialized data, so a copy made by Instantiate
		// starts without them, as in Unity.
		[NonSerialized]
		List<Delegate> mCalls;
		[NonSerialized]
		Delegate[] mSnapshot;

		internal void AddCall(Delegate call)
		{
			if (call == null)
			{
				return;
			}
			if (mCalls == null)
			{
				mCalls = new List<Delegate>();
			}
			mCalls.Add(call);
			mSnapshot = null;
		}

		internal void RemoveCall(Delegate call)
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

		/// <summary>The listeners as they stand when an Invoke starts; null when there are none.</summary>
		internal Delegate[] CallsToInvoke()
		{
			if (mCalls == null || mCalls.Count == 0)
			{
				return null;
			}
			if (mSnapshot == null)
			{
				mSnapshot = mCalls.ToArray();
			}
			return mSnapshot;
		}
	}
}
