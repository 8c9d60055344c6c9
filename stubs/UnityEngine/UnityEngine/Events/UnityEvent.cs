// Stand-in for Unity's UnityEngine.Events.UnityEvent: an event with no arguments whose
// listeners Invoke calls, the persistent ones first, then those added with AddListener in the order they were added (the bookkeeping is
// UnityEventBase's).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddCall(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveCall(call);
		}

		public void Invoke()
		{
			InvokePersistent();
			Delegate[] calls = CallsToInvoke();
			if (calls == null)
			{
				return;
			}
			for (int i = 0; i < calls.Length; i++)
			{
				((UnityAction)calls[i])();
			}
		}
	}
}
