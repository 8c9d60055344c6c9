namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    /*
     * @brief Paralyzed
     */
    public class ActionParalyzed : Action
    {
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Paralyzed;
            }
        }

        /// <summary>
        /// The status the character holds while the action lasts.
        /// </summary>
        protected virtual CharacterStatus status { get { return CharacterStatus.Paralyzed; } }

        /// <summary>
        /// arg must be a boxed float giving seconds; a character is paralyzed until that runs out
        /// or a stop is asked for.
        /// </summary>
        protected override IEnumerator ProcessExecute(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            var duration                    = (float)actionInstance.arg;
            var elapsed                     = 0f;
            var character                   = actionInstance.source.character as Character;
            if (character)
            {
                character.status            = status;
            }

            while (elapsed < duration && !actionInstance.requestStop)
            {
                yield return null;
                elapsed                     += Time.deltaTime;
            }

            // Status is reset only if it is still this one, so a status set by something else
            // during the time, such as death, is kept.
            if (character && character.status == status)
            {
                character.ResetStatus();
            }
        }

        protected override IEnumerator  ProcessStop(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            var character                   = actionInstance.source.character as Character;
            // Also resets here, because a stopped sequence may never reach its own reset.
            if (character && character.status == status)
            {
                character.ResetStatus();
            }
            return base.ProcessStop(actionInstance);
        }
    }
}
