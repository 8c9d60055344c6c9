/*
 * Holds shared data for an AI runtime instance, keyed by type, so the actions on one instance can
 * share one object per data type. Entries are created on first request and linked back to the
 * owning instance. They are cleared together with the base instance data.
 */
using System;
using System.Collections.Generic;
using NorneFen.FSM;
using UnityEngine;
namespace NorneFen.GDK.AI
{
    public class InstanceSharedData
    {
        public AIInstanceBase instance;
    }

    public class AIInstanceBase : InstanceBase
    {
        Dictionary<Type, InstanceSharedData> mSharedDataDict = new Dictionary<Type, InstanceSharedData>();

        public AIInstanceBase()
        {
        }
        public T GetSharedData<T>(bool add) where T : InstanceSharedData
        {
            var t = typeof(T);
            return GetSharedData(t, add) as T;
        }

        public InstanceSharedData GetSharedData(Type dataType)
        {
            return GetSharedData(dataType, true);
        }
        /// <summary>
        /// Returns null for a null type, and also for a missing entry when add is false.
        /// </summary>
        public InstanceSharedData GetSharedData(Type dataType, bool add)
        {
            if (dataType == null)
            {
                return null;
            }
            InstanceSharedData data;
            if (!mSharedDataDict.TryGetValue(dataType, out data))
            {
                if (!add)
                {
                    return null;
                }
                // The entry is built through the type's parameterless constructor once per type,
                // and later calls return that same object.
                data = Activator.CreateInstance(dataType) as InstanceSharedData;
                data.instance = this;
                mSharedDataDict.Add(dataType, data);
            }
            return data;
        }
        public void RemoveSharedData(Type dataType)
        {
            mSharedDataDict.Remove(dataType);
        }
        public void ClearSharedData()
        {
            mSharedDataDict.Clear();
        }
        protected override void ClearData()
        {
            base.ClearData();
            ClearSharedData();
        }
    }
}
