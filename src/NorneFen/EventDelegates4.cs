using System;
using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking four arguments, called in the order they were added. A handler
	/// added twice is called twice; Remove takes out one of them.
	/// </summary>
	public class EventDelegates4<T1, T2, T3, T4>
	{
		public List<Action<T1, T2, T3, T4>> delegates = new List<Action<T1, T2, T3, T4>>();

		public int Count
		{
			get { return delegates.Count; }
		}

		public void Add(Action<T1, T2, T3, T4> handler)
		{
			if (handler == null)
				return;

			delegates.Add(handler);
		}

		public void Remove(Action<T1, T2, T3, T4> handler)
		{
			delegates.Remove(handler);
		}

		public void Clear()
		{
			delegates.Clear();
		}

		/// <summary>
		/// Takes the handlers of source in place of this list's own.
		/// </summary>
		public void CopyFrom(EventDelegates4<T1, T2, T3, T4> source)
		{
			delegates.Clear();
			if (source != null)
				delegates.AddRange(source.delegates);
		}

		/// <summary>
		/// Calls the handlers of the moment: a handler added during the call is first called by
		/// the next Invoke, one removed during it is not called any more.
		/// </summary>
		public void Invoke(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
		{
			int count = delegates.Count;
			if (count == 0)
				return;

			if (count == 1)
			{
				Action<T1, T2, T3, T4> handler = delegates[0];
				handler(arg1, arg2, arg3, arg4);
				return;
			}

			Action<T1, T2, T3, T4>[] handlers = delegates.ToArray();
			for (int i = 0; i < handlers.Length; ++i)
			{
				// Skipped when a handler called before it removed it.
				if (i > 0 && !delegates.Contains(handlers[i]))
					continue;

				handlers[i](arg1, arg2, arg3, arg4);
			}
		}
	}
}
