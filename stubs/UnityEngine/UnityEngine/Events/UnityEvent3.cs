// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0, T1, T2>: an event with three arguments whose
// listeners Invoke calls, the persistent ones first, then those added with AddListener in the order they were added (the bookkeeping is
// UnityEventBase's).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0, T1, T2> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			InvokePersistent(arg0, arg1, arg2);
			Delegate[] calls = CallsToInvoke();
			if (calls == null)
			{
				return;
			}
			for (int i = 0; i < calls.Length; i++)
			{
				((UnityAction<T0, T1, T2>)calls[i])(arg0, arg1, arg2);
			}
		}
	}
}
