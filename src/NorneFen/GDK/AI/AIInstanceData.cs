/*
 * Per-action runtime data for an AI instance. It carries the throttling counter used by
 * AIActionBase.UpdateAction and looks up the shared data object named by sharedDataType on first
 * use.
 */
using System;
using NorneFen.FSM;
using UnityEngine;

namespace NorneFen.GDK.AI
{
    public class AIInstanceData : InstanceDataBase
    {
        public float _elapsedUpdate = 0f;

        InstanceSharedData mSharedData;

        public AIInstanceData()
        {
        }
        public new AIInstanceBase instance
        {
            get { return base.instance as AIInstanceBase; }
        }
        public virtual Type sharedDataType
        {
            get { return null; }
        }
        public InstanceSharedData sharedData
        {
            get
            {
                // The shared data is resolved on first access and then cached, and
                // GetSharedData(Type) creates the entry if it is missing. With a null
                // sharedDataType the value stays null.
                if (mSharedData == null && sharedDataType != null)
                {
                    mSharedData = instance.GetSharedData(sharedDataType);
                }
                return mSharedData;
            }
        }
    }
}
