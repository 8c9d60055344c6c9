/*
 * Moves a dropped item from its position toward a target actor or a fixed point over a set time.
 * The item cannot be picked up while it moves. Currency uses a shorter time, and the drop sound
 * plays only when the owning target is the self character.
 */
namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using NorneFen;
    using NorneFen.FX;

    /*
    * @brief Dropping
    */
    public class ActionDropping : Action
    {
        /// <summary>
        /// Flight time in seconds for items other than currency.
        /// </summary>
        public float                        defaultDuration = 1.5f;
        /// <summary>
        /// Flight time in seconds for ItemCurrency items.
        /// </summary>
        public float                        currencyDuration = 0.7f;
        public override ActionType          actionType
        {
            get
            {
                return ActionType.Dropping;
            }
        }

        // ################################################
        // # Sequence
        // ################################################
        protected override IEnumerator ProcessExecute(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            var sourceActor                 = actionInstance.source     as Actor;
            var targetActor                 = actionInstance.target     as Actor;
            var owner                       = targetActor ? targetActor.character : null;
            var sourcePosition              = sourceActor.position;
            // The arg is unboxed as a Vector3, so it must hold one even when a target actor is
            // given.
            var targetPosition              = (Vector3)actionInstance.arg;
            var duration                    = defaultDuration;
            var elapsed                     = 0.0f;

            // Pickup is turned off for the flight and turned back on once the time has passed.
            if (sourceActor.item)
            {
                sourceActor.item.canPickup  = false;

                if (sourceActor.item is ItemCurrency)
                {
                    duration                = currencyDuration;
                }

                if (sourceActor.item.audioDrop && owner == D.selfCharacter)
                {
                    SoundManager.instance.PlaySound(sourceActor.item.audioDrop, sourceActor.item.soundTypeDrop, 1f, 1f, attachType: SoundManager.SoundAttachType.TargetAttach);
                }
            }

            while (elapsed < duration)
            {
                yield return null;
                elapsed                    += Time.deltaTime;

                if (targetActor)
                {
                    // The end point is recomputed each frame at the target's mid-height, so the
                    // item follows a moving actor. With t = elapsed / duration, 0.35 s of a 0.7 s
                    // flight is halfway; Lerp clamps t at 1, so an overshooting last frame lands
                    // exactly on the end point.
                    sourceActor.position     = Vector3.Lerp(sourcePosition, targetActor.position + Vector3.up * targetActor.scaledHeight / 2, elapsed / duration);
                }
                else
                {
                    sourceActor.position     = Vector3.Lerp(sourcePosition, targetPosition, elapsed / duration);
                }
            }

            if (sourceActor.item)
            {
                sourceActor.item.canPickup  = true;
            }
        }
    }
}
