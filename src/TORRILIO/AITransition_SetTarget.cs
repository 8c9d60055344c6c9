/*
 * Transition that fires when the AI has a target whose actor type is in targetTypes, which
 * defaults to players only.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FSM;
    using NorneFen.GDK;
    using NorneFen.GDK.AI;

    public class AITransition_SetTarget : AITransitionBase
    {
		public ActorType[] targetTypes = { ActorType.Player };
		private HashSet<ActorType> mTargetTypeSet = new HashSet<ActorType>();
		public HashSet<ActorType> targetTypeSet
		{
			get
			{
				// The set is rebuilt from targetTypes whenever its count differs from the array
				// length; for example, growing targetTypes from one to two entries rebuilds it on
				// the next read.
				if (mTargetTypeSet.Count != this.targetTypes.Length)
				{
					mTargetTypeSet = new HashSet<ActorType>(this.targetTypes);
				}
				return mTargetTypeSet;
			}
		}	

		public AITransition_SetTarget()
        {
        }	

        public override bool IsTriggered(InstanceBase instance, InstanceDataBase instanceData)
        {
			AIInstance controller = instance as AIInstance;

			if (!controller.targetActor)
				return false;

			if (targetTypeSet.Contains(controller.targetActor.actorType))
				return true;

            return false;
        }

    }
}
