using System;
using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// A list of handlers taking one argument, called in the order they were added. A handler
	/// added twice is called twice; Remove takes out one of them.
	/// </summary>
	public class EventDelegates1<T>
	{
		public List<Action<T>> delegates = new List<Action<T>>();

		public int Count
		{
			get { return delegates.Count; }
		}

		public void Add(Action<T> handler)
		{
			if (handler == null)
				return;

			delegates.Add(handler);
		}

		public void Remove(Action<T> handler)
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
		public void CopyFrom(EventDelegates1<T> source)
		{
			delegates.Clear();
			if (source != null)
				delegates.AddRange(source.delegates);
		}

		/// <summary>
		/// Calls the handlers of the moment: a handler added during the call is first called by
		/// the next Invoke, one removed during it is not called any more.
		/// </summary>
		public void Invoke(T arg)
		{
			int count = delegates.Count;
			if (count == 0)
				return;

			if (count == 1)
			{
				Action<T> handler = delegates[0];
				handler(arg);
				return;
			}

			Action<T>[] handlers = delegates.ToArray();
			for (int i = 0; i < handlers.Length; ++i)
			{
				// Skipped when a handler called before it removed it.
				if (i > 0 && !delegates.Contains(handlers[i]))
					continue;

				handlers[i](arg);
			}
		}
	}
}
