/*
 * Transition that fires only when the AI has no target. For a monster whose target is beyond its
 * ChaseRange, it calls StopChase and still reports not triggered on that check.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FSM;
    using NorneFen.GDK;
    using NorneFen.GDK.AI;

    public class AITransition_ResetTarget : AITransitionBase
    {
        public AITransition_ResetTarget()
        {
        }

        public override bool IsTriggered(InstanceBase instance, InstanceDataBase instanceData)
        {
			AIInstance controller = instance as AIInstance;

			if (!controller.targetActor)
			{
				return true;
			}

			if (controller.controller.character.isMonster)
			{
				if(Vector3.Distance(controller.controller.character.position, controller.targetActor.position) > controller.controller.character.factorContainer.ChaseRange)
				{
					controller.controller.StopChase(controller.targetActor);
					return false;
				}
			}

            return false;
        }

    }
}
