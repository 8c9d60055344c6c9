/*
 * Runs the attack state of an AI character: it keeps the controller's target in reach and attacks
 * it, and clears the target when it can no longer be attacked. Per-instance Data remembers the
 * action type seen on the previous update and when the chase destination was last refreshed. This
 * lets OnUpdate tell a finished move from an ongoing one and limit repeated MoveTo calls to one
 * per checkPositionTime.
 */
using UnityEngine;

namespace TORRILIO
{
    using NorneFen;
    using NorneFen.FSM;
    using NorneFen.GDK;
    using NorneFen.GDK.AI;

    public class AIStateAttack : AIStateBase
    {
        public class Data : AIInstanceData
        {
            public ActionType lastActionType;
            public float lastProcessed;
            public Vector3 lastPosition;
        }

        /// <summary>
        /// Seconds between refreshes of the chase destination while the character is still moving;
        /// with 0.5, a move issued at time 3.0 is not reissued before 3.5.
        /// </summary>
        public float checkPositionTime = 0.5f;

        public override InstanceDataBase NewInstanceData(InstanceBase instance)
        {
            return new Data();
        }

        #region state methods

		protected override void OnEnter(InstanceBase instance, StateBase oldState, InstanceDataBase oldData, InstanceDataBase newData)
		{
            AIInstance controller = instance as AIInstance;
            Data data = newData as Data;

            Character ch = controller.controller.character;
            if (ch.status != CharacterStatus.Normal)
                return;

            // target 을 attack 할 수 없으
            if (!controller.controller.character.IsAttackable(controller.targetActor, true, false, false))
            {
                controller.targetActor = null;
                return;
            }

            // 시작
            {
                // Recording the current action type lets the first OnUpdate notice when the move
                // issued here has ended.
                data.lastActionType = controller.controller.actor.currentActionType;
                data.lastPosition = controller.targetActor.position;

                // 타겟 공격범위 밖이라면 이동
                if (!controller.controller.character.IsAttackable(controller.targetActor, false, true, true))
                {
                    controller.controller.MoveTo(controller.targetActor.position, controller.targetActor);
                }
                else // 타겟이 공격범위 내라면 공격
                {
                    controller.controller.AttackActor(controller.targetActor);
                }

                // update 시간 기록
                data.lastProcessed = Time.time;
            }
		}

		protected override void OnUpdate(InstanceBase instance, InstanceDataBase instanceData)
		{
			base.OnUpdate(instance, instanceData);

            AIInstance controller = instance as AIInstance;            
            Data data = instanceData as Data;

            ActionInstanceBase action = controller.controller.actor.currentAction;
            ActionType actionType = controller.controller.actor.currentActionType;
            Character ch = controller.controller.character;

            // A running skill is never interrupted: the state does nothing until the skill ends,
            // and lastActionType is left as it was.
            if(actionType == ActionType.Skill)
            {
                return;
            }

            // check target
            if (!controller.controller.character.IsAttackable(controller.targetActor, true, false, false))
            {
                controller.targetActor = null;
                data.lastActionType = actionType;

                return;
            }

            // attack 중인데 attack 하는 대상이 target 과 같다면 넘어간다.
            if (actionType == ActionType.Attack && action.target == controller.targetActor)
            {
                data.lastActionType = actionType;
            }
            else // target 이 attack 범위 내에 들어왔으면 공격, 공격 시작을 했음에도 다시 이동을 시작했을 경우 공격
            {
                if (controller.controller.character.IsAttackable(controller.targetActor, false, true, true))
                {
                    data.lastActionType = actionType;
                    controller.controller.AttackActor(controller.targetActor);
                }
                else
                {
                    // When the previous update saw Move and this one does not, the move ended
                    // short of range, so AttackActor is issued instead of another MoveTo.
                    if (data.lastActionType == ActionType.Move && actionType != ActionType.Move)
                    {
                        if (ch.actor.debug)
                            controller.targetActor.PlayGameMessage("ATTACK - First");

                        data.lastActionType = actionType;
                        controller.controller.AttackActor(controller.targetActor);
                    }
                    else
                    {
                        // update 할 때 가끔씩 target 위치를 갱신한다.
                        if(data.lastProcessed + checkPositionTime > Time.time && actionType == ActionType.Move)
                        {
                            data.lastActionType = actionType;
                        }
                        else
                        {
                            data.lastProcessed = Time.time;
                            data.lastPosition = controller.targetActor.position;
                            controller.controller.MoveTo(controller.targetActor.position, controller.targetActor);
                        }
                    }
                }
            }
		}
        
        #endregion
    }
}
