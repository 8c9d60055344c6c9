using System;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking no argument, called in the order they were added (the list is
	/// EventDelegatesBase's).
	/// </summary>
	public class EventDelegates0 : EventDelegatesBase<Action, ValueTuple>
	{
		public void Invoke()
		{
			InvokeAll(default(ValueTuple));
		}

		protected override void Call(Action handler, ValueTuple args)
		{
			handler();
		}
	}
}
