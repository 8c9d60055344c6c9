/*
 * Recycles arrays of T under one lock. New scans the entry list for an entry whose IsExpired
 * reports true for its elapsed ticks, takes it over, zeroes it and runs the reset action; only
 * when none qualifies does it allocate a fresh array and run the one-time init action. Return
 * finds the entry by reference and marks it unused with zero times, so a later New can pick it up
 * again. instancedCount rises on every New and falls only when a used entry is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using NorneFen.Util;
using Object = UnityEngine.Object;

namespace NorneFen
{
    #region ObjectArrayPool

    public class ObjectArrayPool<T> : IObjectArrayPool
    {
        //- Fields

        private Action<T[]> mResetAction;
        private Action<T[]> mOnetimeInitAction;
        /// <summary>
        /// Every array ever created stays here until Clear; entries are replaced whole, never
        /// removed, so a position keeps its array.
        /// </summary>
        private List<ObjectPoolEntry<T[]>> mCircularPool = new List<ObjectPoolEntry<T[]>>();
        /// <summary>
        /// Locked by New, Return, Clear and DrawAdmin.
        /// </summary>
        private object mLockObject = new object();

        //- Properties

        #region Properties

        public virtual Type objectType { get { return typeof(T[]); } }

        public int totalObjectCount { get { return mCircularPool.Count; } }

        public int instancedCount { get; private set; }

        public bool isAdminOpened { get; set; }

        /// <summary>
        /// Read by _New at allocation time only; arrays already pooled keep the length they were
        /// created with.
        /// </summary>
        public int arrayLength { get; set; }

        #endregion

        //- Constructors

        public ObjectArrayPool()
        {
            mCircularPool = new List<ObjectPoolEntry<T[]>>(ObjectPoolManager.initialPoolSize);
            mResetAction = null;
            mOnetimeInitAction = null;
        }

        public ObjectArrayPool(int initialBufferSize, Action<T[]> ResetAction = null, Action<T[]> OnetimeInitAction = null)
        {
            mCircularPool = new List<ObjectPoolEntry<T[]>>(initialBufferSize);
            mResetAction = ResetAction;
            mOnetimeInitAction = OnetimeInitAction;
        }

        //- Methods

        #region Pool

        protected virtual T[] _New() { return new T[arrayLength]; }

        public object NewObject(int maxUseTime = int.MaxValue) { return New(maxUseTime); }

        public T[] New(int maxUseTime = int.MaxValue)
        {
            lock (mLockObject)
            {
                // Counted before the search, so both the reuse path and the allocation path add
                // one.
                instancedCount++;

                T[] obj;
                int now = Environment.TickCount;

                for (int n = 0; n < mCircularPool.Count; n++)
                {
                    ObjectPoolEntry<T[]> entry = mCircularPool[n];

                    int elapsed = ObjectPoolUtil.CalcElapsedTickCount(true, entry.creationTime, now);
                    if (entry.IsExpired(elapsed))
                    {
                        obj = entry.instance;

                        // The replacement entry restarts the timer at now, keeps the caller's
                        // maxUseTime and marks the array used.
                        mCircularPool[n] = new ObjectPoolEntry<T[]>(obj, now, maxUseTime, true);

                        // Zeroing first means the reset action sees default elements, not data
                        // from the previous user.
                        Array.Clear(obj, 0, obj.Length);

                        if (mResetAction != null) mResetAction(obj);

                        return obj;
                    }
                }

                obj = _New();

                mCircularPool.Add(new ObjectPoolEntry<T[]>(obj, now, maxUseTime, true));

                // Only new arrays get the one-time init; reused ones get the reset action instead.
                if (mOnetimeInitAction != null) mOnetimeInitAction(obj);

                return obj;
            }
        }

        public object _NewInstance() { return _New(); }

        public void Return(T[] instance)
        {
            lock (mLockObject)
            {
                for (int n = 0; n < mCircularPool.Count; n++)
                {
                    // Matched by reference; an array this pool never handed out matches nothing
                    // and is ignored.
                    if (mCircularPool[n].instance != instance) continue;

                    // A second Return of the same array finds it already unused and leaves the
                    // count alone.
                    if (mCircularPool[n].used)
                    {
                        instancedCount--;

                        mCircularPool[n] = new ObjectPoolEntry<T[]>(instance, 0, 0, false);
                    }

                    break;
                }
            }
        }

        public void Return(object instance) { Return(instance as T[]); }

        public void Clear() { lock (mLockObject) mCircularPool.Clear(); }

        #endregion

        #region Admin

        public void DrawAdmin()
        {
            lock (mLockObject)
            {
                for (int n = 0; n < mCircularPool.Count; n++)
                {
                    if (!mCircularPool[n].used) continue;

                    UnityGUI.Label("    " + mCircularPool[n].instance.ToString(), string.Empty);
                }
            }
        }

        #endregion
    }

    #endregion
}
