using System;
using System.Collections.Generic;

namespace NorneFen
{
	#region ObjectPool

	/// <summary>
	/// Pool of T instances; an instance is free again once returned, or once its maxUseTime (in
	/// ticks of Environment.TickCount) has passed even if it was never returned. Subclasses make
	/// and delete the instances (_New, _Delete).
	/// </summary>
	public class ObjectPool<T> : IObjectPool where T : class, new()
	{
		//- Fields

		private Action<T> mResetAction;
		private Action<T> mOnetimeInitAction;
		/// <summary>
		/// Entries stay in the list until Clear; Return only marks one unused.
		/// </summary>
		private List<ObjectPoolEntry<T>> mEntries;
		private Dictionary<T, int> mIndices = new Dictionary<T, int>(new ObjectPoolComparer<T>());
		private Stack<int> mFreeIndices = new Stack<int>();
		/// <summary>
		/// Entries in use with a time limit, which may expire without being returned.
		/// </summary>
		private int mTimedCount = 0;
		private object mLockObject = new object();

		//- Properties

		#region Properties

		public virtual Type objectType { get { return typeof(T); } }

		public int totalObjectCount { get { return mEntries.Count; } }

		public int instancedCount { get; private set; }

		public bool isAdminOpened { get; set; }

		#endregion

		//- Constructors

		public ObjectPool()
			: this(ObjectPoolManager.initialPoolSize, null, null)
		{
		}

		public ObjectPool(int initialBufferSize, Action<T> ResetAction = null, Action<T> OnetimeInitAction = null)
		{
			mEntries = new List<ObjectPoolEntry<T>>(initialBufferSize);
			mResetAction = ResetAction;
			mOnetimeInitAction = OnetimeInitAction;
		}

		//- Methods

		#region Pool

		protected virtual T _New() { return new T(); }

		protected virtual void _Delete(T instance) { }

		public object NewObject(int maxUseTime = int.MaxValue) { return New(maxUseTime); }

		public T New(int maxUseTime = int.MaxValue)
		{
			lock (mLockObject)
			{
				// Counted for reused and new instances alike; only Return lowers it.
				instancedCount++;

				int now = Environment.TickCount;
				int index = -1;

				if (mFreeIndices.Count > 0)
				{
					index = mFreeIndices.Pop();
				}
				else if (mTimedCount > 0)
				{
					for (int n = 0; n < mEntries.Count; n++)
					{
						ObjectPoolEntry<T> entry = mEntries[n];
						if (!entry.used || entry.timeLimit == int.MaxValue)
							continue;

						int elapsed = ObjectPoolUtil.CalcElapsedTickCount(true, entry.creationTime, now);
						if (entry.IsExpired(elapsed))
						{
							mTimedCount--;
							index = n;
							break;
						}
					}
				}

				T obj;
				if (index >= 0)
				{
					obj = mEntries[index].instance;
					mEntries[index] = new ObjectPoolEntry<T>(obj, now, maxUseTime, true);

					if (mResetAction != null) mResetAction(obj);
				}
				else
				{
					obj = _New();
					mIndices[obj] = mEntries.Count;
					mEntries.Add(new ObjectPoolEntry<T>(obj, now, maxUseTime, true));

					// The one-time action runs only on new instances; reused ones get the reset.
					if (mOnetimeInitAction != null) mOnetimeInitAction(obj);
				}

				if (maxUseTime != int.MaxValue)
					mTimedCount++;

				return obj;
			}
		}

		public object _NewInstance() { return _New(); }

		/// <summary>
		/// Returning an instance twice, or one this pool did not make, does nothing.
		/// </summary>
		public void Return(T instance)
		{
			if (instance == null)
				return;

			lock (mLockObject)
			{
				int index;
				if (!mIndices.TryGetValue(instance, out index))
					return;

				ObjectPoolEntry<T> entry = mEntries[index];
				if (!entry.used)
					return;

				instancedCount--;
				if (entry.timeLimit != int.MaxValue)
					mTimedCount--;

				mEntries[index] = new ObjectPoolEntry<T>(instance, 0, 0, false);
				mFreeIndices.Push(index);
			}
		}

		public void Return(object instance) { Return(instance as T); }

		/// <summary>
		/// Forgets every instance, deleting each through _Delete.
		/// </summary>
		public void Clear()
		{
			lock (mLockObject)
			{
				for (int n = 0; n < mEntries.Count; n++)
					_Delete(mEntries[n].instance);

				mEntries.Clear();
				mIndices.Clear();
				mFreeIndices.Clear();
				mTimedCount = 0;
				instancedCount = 0;
			}
		}

		#endregion

		#region Admin

		public void DrawAdmin()
		{
			lock (mLockObject)
			{
				for (int n = 0; n < mEntries.Count; n++)
				{
					if (!mEntries[n].used) continue;

					UnityGUI.Label("    " + mEntries[n].instance.ToString(), string.Empty);
				}
			}
		}

		#endregion
	}

	#endregion
}
