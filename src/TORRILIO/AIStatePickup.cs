/*
 * Moves an AI character to the item held by its target actor and picks it up. CanPickup gates each
 * step. OnEnter either starts a move or tries the pickup at once. OnUpdate stops and picks up once
 * in range, and otherwise reissues a move whenever the character is not already moving. A failed
 * pickup records the actor in the AIData_FindTarget shared data, and the target is cleared after
 * every pickup attempt.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FSM;
    using NorneFen.GDK;
	using NorneFen.GDK.AI;

    public class AIStatePickup : AIStateBase
    {
		public class Data : AIInstanceData
		{
			/// <summary>
			/// Names AIData_FindTarget as the shared data type; targetData returns sharedData cast
			/// to it, or null if it is of another type.
			/// </summary>
			public override System.Type sharedDataType { get { return typeof(AIData_FindTarget); } }
			public AIData_FindTarget targetData { get { return this.sharedData as AIData_FindTarget; } }
		}

        public AIStatePickup()
        {
        }

        public override InstanceDataBase NewInstanceData(InstanceBase instance)
        {
            return new Data();
        }

		#region methods
		/// <summary>
		/// With checkRange false, only the target, item, status, pickup flag and scene are tested;
		/// with true, the actor must also be in pickup range.
		/// </summary>
		protected virtual bool CanPickup(AIInstance aiInstance, Actor actor, bool checkRange)
		{
			if (!aiInstance.targetActor || !actor || !actor.item)
				return false;

            if (aiInstance.controller.character.status != CharacterStatus.Normal)
                return false;

			Item item = actor.item;
			if (!item.canPickup)
				return false;

			if (actor.scene != aiInstance.controller.actor.scene)
				return false;

			if (checkRange && !aiInstance.controller.character.IsInPickupRange(actor))
				return false;

			return true;
		}
		#endregion

        #region state methods

		protected override void OnEnter(InstanceBase instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
		{
            AIInstance controller = instance as AIInstance;
            Data data = newData as Data;

			if(!CanPickup(controller, controller.targetActor, false))
			{
				controller.targetActor = null;
				return;
			}

            Item item = controller.targetActor.item;
			if (!controller.controller.character.IsInPickupRange(item.actor))
			{
				controller.controller.MoveTo(item.position, null);
			}
			else // pickup
			{
                if(!controller.controller.character.PickupItem(item))
                {
                    if(controller.controller.actor.debug)
                        LogMon.Log("AIStatePickup.OnEnter() info : character(" + controller.controller.name + ") - failed PickupItem(), ExlucdeTarget(" + controller.targetActor.name + ")", this);
                    // 잘못 찾은거
                    data.targetData.ExcludeActor(controller.targetActor);
                }
				controller.targetActor = null;
			}
		}

		protected override void OnUpdate(InstanceBase instance, InstanceDataBase instanceData)
		{
			base.OnUpdate(instance, instanceData);

            AIInstance controller = instance as AIInstance;
            Data data = instanceData as Data;
			ActionType actionType = controller.controller.actor.currentActionType;

			// 타겟은 NULL 인데 타겟의 ACTION 이 MOVE 인 경우가 발생하기에 체크해줌
			if (!CanPickup(controller, controller.targetActor, false))
			{
                data.targetData.ExcludeActor(controller.targetActor);
                controller.targetActor = null;
				return;
			}

            Item item = controller.targetActor.item;
			if (controller.controller.character.IsInPickupRange(controller.targetActor))
			{
                controller.controller.Stop();
                if(!controller.controller.character.PickupItem(item))
                {
                    data.targetData.ExcludeActor(controller.targetActor);
                }
                controller.targetActor = null;
            }
			else
			{
                // 피할수 있기때문에 가끔씩 타겟 위치 갱신둡니다.
                if (actionType != ActionType.Move)
                {
                    controller.controller.MoveTo(item.position, null);
                }
            }
		}

        #endregion
    }
}
