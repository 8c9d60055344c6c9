/*
 * Keeps a shared, time-limited exclusion list of actors, keyed by Unity instance ID, so AI states
 * can skip actors that recently failed. ExcludeActor stamps the current time, and IsExcluded
 * reports whether that stamp is under 60 seconds old. CancelExcludeActor drops the entry early.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FSM;
    using NorneFen.GDK.AI;
    

    public class AIData_FindTarget : InstanceSharedData
    {
        public const float expireTime = 60;
        /// <summary>
        /// Expired entries are purged at most once every 5 seconds, during an IsExcluded call.
        /// IsExcluded also checks the age itself, so an entry older than 60 seconds reads as not
        /// excluded even before it is purged.
        /// </summary>
        public const float expireCheckTime = 5;

        public float lastSearchRangeTime;

        private float mLastCheckTime;
        private Dictionary<int, float> mExcludeActors = new Dictionary<int, float>();
        private List<int> mExcludeActorKeys = new List<int>();


        public AIData_FindTarget()
        {
        }

        #region methods

        void CheckExpiration()
        {
            float currentTime = Time.time;
            if (currentTime - mLastCheckTime < expireCheckTime)
                return;

            mExcludeActorKeys.Clear();
            // Keys are copied into a reusable list first, because removing from a Dictionary while
            // enumerating its Keys would throw.
            mExcludeActorKeys.AddRange(mExcludeActors.Keys);
            for (int i = 0; i < mExcludeActorKeys.Count; i++)
            {
                int key = mExcludeActorKeys[i];
                if (currentTime - mExcludeActors[key] >= expireTime)
                {
                    mExcludeActors.Remove(key);
                }
            }

            mLastCheckTime = currentTime;
        }

        public bool IsExcluded(Actor actor)
        {
            // A missing or destroyed actor counts as excluded, so callers never pick it.
            if (!actor)
                return true;

            CheckExpiration();

            float lastTime;
            if (mExcludeActors.TryGetValue(actor.GetInstanceID(), out lastTime))
            {
                if (Time.time - lastTime < expireTime)
                    return true;
                else
                    return false;
            }
            return false;
        }

        public void ExcludeActor(Actor actor)
        {
            if (!actor)
                return;

            if (mExcludeActors.ContainsKey(actor.GetInstanceID()))
            {
                mExcludeActors[actor.GetInstanceID()] = Time.time;
            }
            else
            {
                mExcludeActors.Add(actor.GetInstanceID(), Time.time);
            }
        }

        public void CancelExcludeActor(Actor actor)
        {
            if (!actor)
                return;

            mExcludeActors.Remove(actor.GetInstanceID());
        }

        #endregion
    }
}
