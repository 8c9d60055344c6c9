using System;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking one argument, called in the order they were added (the list is
	/// EventDelegatesBase's).
	/// </summary>
	public class EventDelegates1<T> : EventDelegatesBase<Action<T>, T>
	{
		public void Invoke(T arg)
		{
			InvokeAll(arg);
		}

		protected override void Call(Action<T> handler, T arg)
		{
			handler(arg);
		}
	}
}
