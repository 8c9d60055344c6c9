using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// What EventDelegates0 to EventDelegates4 share: a list of handlers, called in the order they
	/// were added. A handler added twice is called twice; Remove takes out one of them. TArgs holds
	/// the arguments of one Invoke.
	/// </summary>
	public abstract class EventDelegatesBase<THandler, TArgs> where THandler : class
	{
		public List<THandler> delegates = new List<THandler>();

		public int Count
		{
			get { return delegates.Count; }
		}

		public void Add(THandler handler)
		{
			if (handler == null)
				return;

			delegates.Add(handler);
		}

		public void Remove(THandler handler)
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
		public void CopyFrom(EventDelegatesBase<THandler, TArgs> source)
		{
			delegates.Clear();
			if (source != null)
				delegates.AddRange(source.delegates);
		}

		/// <summary>
		/// Calls one handler with the arguments.
		/// </summary>
		protected abstract void Call(THandler handler, TArgs args);

		/// <summary>
		/// Calls the handlers of the moment: a handler added during the call is first called by
		/// the next Invoke, one removed during it is not called any more.
		/// </summary>
		protected void InvokeAll(TArgs args)
		{
			int count = delegates.Count;
			if (count == 0)
				return;

			if (count == 1)
			{
				Call(delegates[0], args);
				return;
			}

			THandler[] handlers = delegates.ToArray();
			for (int i = 0; i < handlers.Length; ++i)
			{
				// Skipped when a handler called before it removed it.
				if (i > 0 && !delegates.Contains(handlers[i]))
					continue;

				Call(handlers[i], args);
			}
		}
	}
}
