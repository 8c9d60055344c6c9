/*
 * Makes an idle AI character wander: after a random delay it moves to a random scene position near
 * itself, then schedules the next move. The due time lives in per-instance Data, seeded on start
 * and refreshed by each Wander call. Updates do nothing while the character is not in Normal
 * status or has no scene.
 */
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.GDK.AI;

namespace TORRILIO
{
    public class AIAction_Wander : AIActionBase
    {
        public class Data : AIInstanceData
        {
            public float nextWanderTime;
        }


        public bool wander = true;
        /// <summary>
        /// Seconds between moves, drawn from [x, y]; with (2, 4), a wander at time 10 schedules the
        /// next one between 12 and 14.
        /// </summary>
        public Vector2 wanderDelay = new Vector2(2, 4);
        public Vector2 wanderDistance = new Vector2(1, 5);

        public override NorneFen.FSM.InstanceDataBase NewInstanceData(NorneFen.FSM.InstanceBase instance)
        {
            return new Data();
        }

        #region state methods

        protected override void OnStartAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnStartAction(instance, instanceData);

            Data data = instanceData as Data;

            if (wander)
            {
                data.nextWanderTime = Time.time + Random.Range(wanderDelay.x, wanderDelay.y);
            }
        }

        protected override void OnUpdateAction(AIInstanceBase instance, AIInstanceData instanceData)
        {
            base.OnUpdateAction(instance, instanceData);

            AIInstance controller = instance as AIInstance;
            Character ch = controller.controller.character;
            Data data = instanceData as Data;

            if (ch.status != CharacterStatus.Normal)
                return;

            if (!controller.controller.character.actor.scene)
                return;

            // If wander is false on start, nextWanderTime keeps its default of zero, so setting it
            // true later makes the first update wander at once.
            if (wander && data.nextWanderTime <= Time.time)
            {
                Wander(controller, data);
            }
        }

        #endregion

        public void Wander(AIInstance instance, Data data)
        {
            if (instance.controller.actor.debug)
                LogMon.Log("AIAction_Wander.Wander() : instance(" + instance.name + ")");

            data.nextWanderTime = Time.time + Random.Range(wanderDelay.x, wanderDelay.y);

            float distance = Random.Range(wanderDistance.x, wanderDistance.y);

            Vector3 targetPosition = instance.controller.actor.scene.sceneRes.GetRandomPosition(
                instance.controller.character.position, distance);
    
            instance.controller.MoveTo(targetPosition, null);
        }
    }

}
