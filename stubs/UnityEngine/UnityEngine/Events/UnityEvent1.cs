// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0>: an event with one argument whose
// listeners Invoke calls, the persistent ones first, then those added with AddListener in the order they were added (the bookkeeping is
// UnityEventBase's).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveCall(call);
		}

		public void Invoke(T0 arg0)
		{
			InvokePersistent(arg0);
			Delegate[] calls = CallsToInvoke();
			if (calls == null)
			{
				return;
			}
			for (int i = 0; i < calls.Length; i++)
			{
				((UnityAction<T0>)calls[i])(arg0);
			}
		}
	}
}
