namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;

    /*
     * @brief Idle
     */
    public class ActionIdle : Action
    {
        public override ActionType          actionType
        {
            get
            {
                return ActionType.Idle;
            }
        }

        /// <summary>
        /// Plays the animator's idle and holds the action open until a stop is asked for.
        /// </summary>
        protected override IEnumerator ProcessExecute(NorneFen.GDK.ActionInstanceBase actionInstance)
        {
            var animator                    = actionInstance.source.actorRes ? actionInstance.source.actorRes.actorAnimator : null;
            if (animator)
            {
                animator.OnIdle();
            }

            while (!actionInstance.requestStop)
            {
                yield return null;
            }
        }
    }
}
