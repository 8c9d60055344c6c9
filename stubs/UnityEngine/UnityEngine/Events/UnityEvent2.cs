// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0, T1>: an event with two arguments whose
// listeners Invoke calls, the persistent ones first, then those added with AddListener in the order they were added (the bookkeeping is
// UnityEventBase's).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			InvokePersistent(arg0, arg1);
			Delegate[] calls = CallsToInvoke();
			if (calls == null)
			{
				return;
			}
			for (int i = 0; i < calls.Length; i++)
			{
				((UnityAction<T0, T1>)calls[i])(arg0, arg1);
			}
		}
	}
}
