using System;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking two arguments, called in the order they were added (the list is
	/// EventDelegatesBase's).
	/// </summary>
	public class EventDelegates2<T1, T2> : EventDelegatesBase<Action<T1, T2>, ValueTuple<T1, T2>>
	{
		public void Invoke(T1 arg1, T2 arg2)
		{
			InvokeAll(ValueTuple.Create(arg1, arg2));
		}

		protected override void Call(Action<T1, T2> handler, ValueTuple<T1, T2> args)
		{
			handler(args.Item1, args.Item2);
		}
	}
}
