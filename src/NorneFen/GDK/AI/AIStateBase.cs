/*
 * Implements an AI state that drives the action nodes connected below it. Whenever the node's
 * connections change, the actions list is rebuilt from its outgoing AIActionConnections. Entering,
 * updating and leaving the state then call StartAction, UpdateAction and EndAction on each listed
 * action in list order. Each call passes that action's own data, taken from the instance. In each
 * case the base state hook runs before the actions.
 */
using System;
using System.Collections.Generic;
using NorneFen.FSM;
using NorneFen.Nodes;
using UnityEngine;


namespace NorneFen.GDK.AI
{
    public class AIStateBase : StateBase
    {
        public List<AIActionBase> actions = new List<AIActionBase>();

        public AIStateBase()
        {
        }

        public override bool CanBeStarted(Type connectionType)
        {
            // Only subclasses of AITransitionBase count here, not the base type itself, while
            // action connections also accept their exact type.
            if (connectionType.IsSubclassOf(typeof(AITransitionBase)))
            {
                return true;
            }

            if (connectionType == typeof(AIActionConnection) || connectionType.IsSubclassOf(typeof(AIActionConnection)))
            {
                return true;
            }
            return false;
        }
        public override bool CanBeEnded(Type connectionType)
        {
            if (connectionType.IsSubclassOf(typeof(AITransitionBase)))
            {
                return true;
            }
            return false;
        }
        public override void OnChangeConnection()
        {
            base.OnChangeConnection();

            // Clearing first stops the list from gathering duplicates across rebuilds. Connections
            // that are not action connections, and those whose end is not an AIActionBase, are
            // skipped.
            actions.Clear();
            for (int i = 0; i < node.startConnections.Count; ++i)
            {
                var startConnection = node.startConnections[i];
                var actionConnection = startConnection as AIActionConnection;
                if (!actionConnection)
                {
                    continue;
                }
                var actionNode = actionConnection.connection.endContainer as AIActionBase;
                if (actionNode)
                {
                    actions.Add(actionNode);
                }
            }
        }
        protected override void OnEnter(InstanceBase instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
        {
            base.OnEnter(instance, oldState, oldData, newData);
            var AIInstance = instance as AIInstanceBase;
            for (int i = 0; i < actions.Count; ++i)
            {
                var action = actions[i];
                if (action)
                {
                    // Each action gets its own data object from the instance, looked up by the
                    // action node. A result that is not an AIInstanceData becomes null through the
                    // as cast.
                    action.StartAction(AIInstance, instance.GetInstanceData(action, true) as AIInstanceData);
                }
            }
        }
        protected override void OnLeave(InstanceBase instance, StateBase newState, InstanceDataBase oldData, InstanceDataBase newData)
        {
            base.OnLeave(instance, newState, oldData, newData);
            var AIInstance = instance as AIInstanceBase;
            for (int i = 0; i < actions.Count; ++i)
            {
                var action = actions[i];
                if (action)
                {
                    action.EndAction(AIInstance, instance.GetInstanceData(action, true) as AIInstanceData);
                }
            }
        }
        protected override void OnUpdate(InstanceBase instance, InstanceDataBase instanceData)
        {
            base.OnUpdate(instance, instanceData);
            var AIInstance = (AIInstanceBase)instance;
            for (int i = 0; i < actions.Count; ++i)
            {
                var action = actions[i];
                if (action)
                {
                    // Unlike enter and leave, this uses direct casts, so a non-null instance or
                    // data object of another type throws InvalidCastException instead of becoming
                    // null.
                    action.UpdateAction(AIInstance, (AIInstanceData)instance.GetInstanceData(action, true));
                }
            }
        }
    }
}
