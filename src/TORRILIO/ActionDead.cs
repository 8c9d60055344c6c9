/*
 * Plays the actor's death sound, attached to its transform when its resources have one, then
 * yields each frame until a stop is requested, changing no other state.
 */
namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using NorneFen;
    using NorneFen.FX;
    using NorneFen.GDK;
    
    /*
     * @brief Dead
     */
    public class ActionDead : Action
    {
        // ################################################
        // # Trigger / Operator
        // ################################################
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Dead;
            }
        }

        // ################################################
        // # Sequence
        // ################################################
        protected override IEnumerator  ProcessExecute(ActionInstanceBase actionInstance)
        {
            // The cast yields null when the resources are not ActorRes, and the sound is then
            // skipped.
            var sourceRes                   = actionInstance.source.actorRes as ActorRes;
            if (sourceRes && sourceRes.audioDead)
            {
                SoundManager.instance.PlaySound(sourceRes.audioDead, "Dead", attachType: SoundManager.SoundAttachType.TargetAttach, target: sourceRes.transform);
            }

            // The action only ends on request.
            while (!actionInstance.requestStop)
            {
    	        yield return null;
            }
        }
    }
}
