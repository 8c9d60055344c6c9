// Stand-in for Unity's UnityEngine.Events.UnityEventBase: the listener bookkeeping that UnityEvent
// and UnityEvent<T0..T3> share. Listeners are called in the order they were added; one added or
// removed while Invoke runs takes effect from the next Invoke. The inspector's persistent
// listeners (a target object and the name of its method, serialized, so that a copy made by
// Instantiate calls the copied target) come first; content code sets them with
// AddPersistentListener, as the inspector would.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEventBase
	{
		[Serializable]
		class PersistentCall
		{
			public Object target;
			public string methodName;
		}

		[SerializeField]
		List<PersistentCall> mPersistentCalls = new List<PersistentCall>();

		// Listeners added at run time are not serialized data, so a copy made by Instantiate
		// starts without them, as in Unity.
		[NonSerialized]
		List<Delegate> mCalls;
		[NonSerialized]
		Delegate[] mSnapshot;

		internal void AddCall(Delegate call)
		{
			if (call == null)
			{
				return;
			}
			if (mCalls == null)
			{
				mCalls = new List<Delegate>();
			}
			mCalls.Add(call);
			mSnapshot = null;
		}

		internal void RemoveCall(Delegate call)
		{
			if (mCalls == null || call == null)
			{
				return;
			}
			if (mCalls.RemoveAll(c => c.Equals(call)) > 0)
			{
				mSnapshot = null;
			}
		}

		public void RemoveAllListeners()
		{
			if (mCalls == null)
			{
				return;
			}
			mCalls.Clear();
			mSnapshot = null;
		}

		/// <summary>The listeners as they stand when an Invoke starts; null when there are none.</summary>
		internal Delegate[] CallsToInvoke()
		{
			if (mCalls == null || mCalls.Count == 0)
			{
				return null;
			}
			if (mSnapshot == null)
			{
				mSnapshot = mCalls.ToArray();
			}
			return mSnapshot;
		}
	
		/// <summary>A listener set in the inspector: the target's method of that name, public or not.</summary>
		public void AddPersistentListener(Object target, string methodName)
		{
			mPersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		/// <summary>
		/// Calls the persistent listeners whose target lives, with the event's arguments where the
		/// method takes them, or with none.
		/// </summary>
		internal void InvokePersistent(params object[] args)
		{
			foreach (PersistentCall call in mPersistentCalls.ToArray())
			{
				if (!call.target)
					continue;

				MethodInfo method = null;
				foreach (MethodInfo m in call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					int count = m.GetParameters().Length;
					if (m.Name == call.methodName && (count == 0 || count == args.Length) && (method == null || count > 0))
						method = m;
				}
				if (method == null)
				{
					Debug.LogError("UnityEvent: " + call.target.GetType().Name + " has no method " + call.methodName);
					continue;
				}

				try
				{
					method.Invoke(call.target, method.GetParameters().Length == 0 ? null : args);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException ?? e);
				}
			}
		}
	}
}
