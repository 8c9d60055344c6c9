using System;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking four arguments, called in the order they were added (the list is
	/// EventDelegatesBase's).
	/// </summary>
	public class EventDelegates4<T1, T2, T3, T4> : EventDelegatesBase<Action<T1, T2, T3, T4>, ValueTuple<T1, T2, T3, T4>>
	{
		public void Invoke(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			InvokeAll(ValueTuple.Create(arg1, arg2, arg3, arg4));
		}

		protected override void Call(Action<T1, T2, T3, T4> handler, ValueTuple<T1, T2, T3, T4> args)
		{
			handler(args.Item1, args.Item2, args.Item3, args.Item4);
		}
	}
}
