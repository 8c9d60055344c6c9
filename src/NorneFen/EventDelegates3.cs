using System;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking three arguments, called in the order they were added (the list is
	/// EventDelegatesBase's).
	/// </summary>
	public class EventDelegates3<T1, T2, T3> : EventDelegatesBase<Action<T1, T2, T3>, ValueTuple<T1, T2, T3>>
	{
		public void Invoke(T1 arg1, T2 arg2, T3 arg3)
		{
			InvokeAll(ValueTuple.Create(arg1, arg2, arg3));
		}

		protected override void Call(Action<T1, T2, T3> handler, ValueTuple<T1, T2, T3> args)
		{
			handler(args.Item1, args.Item2, args.Item3);
		}
	}
}
