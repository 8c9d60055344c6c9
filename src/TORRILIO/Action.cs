/*
 * Abstract base for actor abilities, with helpers used during an action instance: LookAtTarget
 * turns the source toward the target, and ProcessExecuteAnimation starts an animation and waits
 * until it plays.
 */
using System;
using System.Collections;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    /// <summary>
    ///     Action의 기본 인터페이스를 제공하는 클래스입니다.
    ///     Action이란 Actor의 능력을 의미하며 전투 블록의 개념을 배제한 개념입니다.
    /// </summary>
    public abstract class Action : ActionEnum<ActionType>
    {
        protected Action() : base()
        {
        }

        protected virtual void DebugAction(ActionInstanceBase actionInstance)
        {
        }

        /// <summary>
        ///     타겟의 위치로 시선이동을 합니다.
        /// </summary>
        public void LookAtTarget(ActionInstanceBase actionInstance)
        {
            if (actionInstance.target)
            {
                var lookAtTargetPosition = actionInstance.target.position;
                // Copying the source's height limits the turn to yaw, so the source never tilts up
                // or down.
                lookAtTargetPosition.y = actionInstance.source.position.y;
                actionInstance.source.LookAt(lookAtTargetPosition);
            }
        }

        /// <summary>
        ///     소스에 애니메이션을 실행하는 액션블럭
        /// </summary>
        protected IEnumerator ProcessExecuteAnimation(Actor source, string animName, float animSpeed)
        {
            var actorAnimator = source && source.actorRes ? source.actorRes.actorAnimator : null;
            if (!actorAnimator)
            {
                $"Action.ProcessExecuteAnimation() error : action({actionName}), source({(source ? source.name : "null")}), ActorAnimator is null"
                    .LogError();
                yield break;
            }

            // Skipped when the current animation name already begins with animName, so an
            // animation already playing is not restarted.
            if (!actorAnimator.currentAnimName.StartsWith(animName, StringComparison.Ordinal))
            {
                actorAnimator.ExecuteAction(animName, animSpeed, true);
                // Yields one frame at a time until the name matches exactly, and stops early if
                // the animator is destroyed.
                while (actorAnimator && actorAnimator.currentAnimName != animName)
                    yield return null;
            }
        }
    }
}
