/*
 * Defines the base node for AI actions, which a state starts, updates and ends. Subclasses
 * override the protected On hooks, and the public StartAction, EndAction and UpdateAction wrappers
 * add debug logging and update throttling around them. The node can only be the end of an
 * AIActionConnection or its subclass, never the start of a connection. When the instance data
 * passed in is null, UpdateAction does no throttling and runs the hook on every call.
 */
using System;
using NorneFen.FSM;
using UnityEngine;

using NorneFen.Nodes;
namespace NorneFen.GDK.AI
{
    public class AIActionBase : NodeContainer, IInstanceDataProcessor
    {
        /// <summary>
        /// Seconds between OnUpdateAction calls; zero or less means every update runs the hook.
        /// </summary>
        [SerializeField]
        float _updateDelay = 0f;

        public AIActionBase()
        {
        }
        public virtual float updateDelay
        {
            get { return _updateDelay; }
        }
        protected virtual void OnStartAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
        }
        protected virtual void OnEndAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
        }
        protected virtual void OnUpdateAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
        }
        public virtual InstanceDataBase NewInstanceData(InstanceBase instanceBase)
        {
            return null;
        }
        public override bool CanBeStarted(Type connectionType)
        {
            return false;
        }
        public override bool CanBeEnded(Type connectionType)
        {
            // Accepts the exact connection type as well as any subclass, because IsSubclassOf
            // alone is false for the type itself.
            if (connectionType == typeof(AIActionConnection) || connectionType.IsSubclassOf(typeof(AIActionConnection)))
            {
                return true;
            }
            return false;
        }
        public void StartAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            if (instance.debug)
            {
                LogMon.Log(string.Format("AIActionBase.StartAction() : {0} ({1})", GetType().ToString(), instance.name), instance);
            }
            OnStartAction(instance, instanceData);
        }
        public void EndAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            if (instance.debug)
            {
                LogMon.Log(string.Format("AIActionBase.EndAction() : {0} ({1})", GetType().ToString(), instance.name), instance);
            }
            OnEndAction(instance, instanceData);
        }
        public void UpdateAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            // The elapsed time lives in the per-instance data, so each AI instance keeps its own
            // clock. For example, with a delay of 0.5 at 60 fps, about every 30th call passes, and
            // the counter is reset to zero, which drops any overshoot.
            if (updateDelay > 0f && instanceData != null)
            {
                instanceData._elapsedUpdate += Time.deltaTime;
                if (instanceData._elapsedUpdate < updateDelay) { return; }
                instanceData._elapsedUpdate = 0f;
            }
            OnUpdateAction(instance, instanceData);
        }
    }
}
