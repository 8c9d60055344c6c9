/*
 * Keeps an AI character within a distance band of its controller's target actor. On start and on
 * each update, NeedFollow decides whether a move is needed. Follow then picks a random scene
 * position around the target and moves there, storing that destination in per-instance Data for
 * the next check.
 */
using UnityEngine;
using NorneFen;
using NorneFen.FSM;
using NorneFen.GDK;
using NorneFen.GDK.AI;

namespace TORRILIO
{
    public class AIAction_Follow : AIActionBase
    {
        public class Data : AIInstanceData
        {
            /// <summary>
            /// Last destination picked by Follow; NeedFollow compares it with the target position
            /// while a move is running.
            /// </summary>
            public Vector3 targetPosition;
        }

        /// <summary>
        /// x bounds the nearest and y the farthest follow distance; y is also NeedFollow's stop
        /// threshold.
        /// </summary>
        public Vector2 followDistance = new Vector2(3, 7);

        public override InstanceDataBase NewInstanceData(InstanceBase instance)
        {
            return new Data();
        }

        protected override void OnStartAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnStartAction(instance, instanceData);

            AIInstance controller = instance as AIInstance;
            Character ch = controller.controller.character;
            Data data = instanceData as Data;

            if (NeedFollow(controller, data))
                Follow(controller, data);
        }

        protected override void OnUpdateAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnUpdateAction(instance, instanceData);

            AIInstance controller = instance as AIInstance;
            Character ch = controller.controller.character;
            Data data = instanceData as Data;

            if (NeedFollow(controller, data))
                Follow(controller, data);
        }

        public bool NeedFollow(AIInstance instance, Data instanceData)
        {
            if (!instance.controller.targetActor)
                return false;

            if (!instance.controller.character.actor.scene)
                return false;

            Character ch = instance.controller.character;
            if (ch.status != CharacterStatus.Normal)
                return false;

            // With the default (3, 7), a target 5 units away stops any running move and returns
            // false. A target 9 units away asks for a new move unless one is running whose
            // destination is already within 7 units of the target.
            float targetDist = Vector3.Distance(instance.controller.targetActor.position, ch.position);

            if (targetDist <= followDistance.y)
            {
                // 멈추기
                if (ch.actor.currentActionType == ActionType.Move)
                    instance.controller.StopAction();

                return false;
            }
            else
            {
                if (ch.actor.currentActionType == ActionType.Move)
                {
                    targetDist = Vector3.Distance(instance.controller.targetActor.position, instanceData.targetPosition);

                    if (targetDist < followDistance.y)
                        return false; // 이동 중인데 타겟의 위치와 내가 이동하려고 하는 곳의 위치와 멀면 해당 위치로 이동시킨다.
                }
            }
            return true;
        }

        public void Follow(AIInstance instance, Data instanceData)
        {
            // Drawing the radius from [x, y] places the destination 3 to 7 units from the target
            // with the defaults.
            float targetDist = Random.Range(followDistance.x, followDistance.y);

            instanceData.targetPosition = instance.controller.actor.scene.sceneRes.GetRandomPosition(
                instance.controller.targetActor.position, targetDist);

            instance.controller.MoveTo(instanceData.targetPosition, null);
        }
    }
}
