/*
 * Idle state for an AI character: on entry it logs if the actor is in debug mode, runs the base
 * entry, and, unless the character is dead, calls ClearAndExecute with Idle.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.GDK;
    using NorneFen.GDK.AI;
    using NorneFen.FSM;

    public class AIStateIdle : AIStateBase
    {
        protected override void OnEnter(InstanceBase _instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
		{
            AIInstance instance = _instance as AIInstance;

            if (instance.controller.actor.debug)
                LogMon.Log("AIStateIdle.OnEnter()", instance.controller.actor);

            base.OnEnter(_instance, oldState, oldData, newData);

            if (instance.controller.character.status != CharacterStatus.Dead)
                instance.controller.actor.ClearAndExecute(ActionType.Idle);
		}


    }
}
