using UnityEngine;
using System.Collections;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    /*
     * @brief Teleport
     */
    public class ActionTeleport : Action
    {
        // ################################################
        // # Trigger / Operator
        // ################################################
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Teleport;
            }
        }

        // ################################################
        // # Instance
        // ################################################
        public override ActionInstanceBase NewActionInstance()
        {
            return ObjectPoolManager.New<ActionInstanceTeleport>();
        }

        // ################################################
        // # Sequence
        // ################################################
        /// <summary>
        /// Casts until castingTime runs out (a second portal use sets it to 0), then puts the
        /// source into the target scene. The self player leaves its scene before the exclusive
        /// load, which would otherwise unload it with the old scene; other characters only take
        /// the scene id and are removed when the action ends.
        /// </summary>
        protected override IEnumerator  ProcessExecute(ActionInstanceBase actionInstance)
        {
            if (actionInstance.source && actionInstance.source.debug)
            {
                DebugAction(actionInstance);
            }

            var instance                    = actionInstance as ActionInstanceTeleport;
            var source                      = instance.source as Actor;
            var character                   = source.character;

            while (instance.castingTime > 0f)
            {
                yield return null;
                instance.castingTime        -= Time.deltaTime;
            }

            if (character && character.isSelfPlayer && source.sceneId != instance.sceneId)
            {
                source.scene                = null;
                SceneManager.instance.LoadSceneAsync(instance.sceneId, true);
                while (SceneManager.instance.isLoadingScene)
                {
                    yield return null;
                }
            }
            source.sceneId                  = instance.sceneId;

            // Without a target position the character lands on a random point of the scene.
            var position                    = instance.targetPosition;
            if (position == Character.INVALID_POSITION && source.sceneRes)
            {
                position                    = source.sceneRes.GetRandomPosition();
            }
            if (position != Character.INVALID_POSITION)
            {
                if (character && character.pathMover)
                    character.pathMover.Warp(position);
                else
                    source.position         = position;
            }

            // The untargettable state set for the jump (SkillPortal, auto teleport) ends on landing.
            source.unTargettable            = false;
        }
    }
}
