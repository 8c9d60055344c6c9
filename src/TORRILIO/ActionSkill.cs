namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using NorneFen;
    using NorneFen.GDK;

    /*
     * @brief Skill
     */
    public class ActionSkill : Action
    {
        // ################################################
        // # Trigger / Operator
        // ################################################
        public override ActionType      actionType
        {
            get
            {
                return ActionType.Skill;
            }
        }

        // ################################################
        // # Sequence
        // ################################################
        /// <summary>
        /// arg is the Skill cast at the target. The source turns to the target and plays the
        /// skill's animation; with hasAnimEvent the skill waits for the clip's OnSkill event, and
        /// the time until then is its castingTime. A stop before that cancels the cast unused.
        /// Then the skill's own process runs with isUsing set, and with waitForAnimationEnd the
        /// action lasts until the animation ends.
        /// </summary>
        protected override IEnumerator  ProcessExecute(ActionInstanceBase actionInstance)
        {
            if (actionInstance.source && actionInstance.source.debug)
            {
                DebugAction(actionInstance);
            }

            var source                      = actionInstance.source as Actor;
            var skill                       = actionInstance.arg as Skill;
            if (!skill)
            {
                LogMon.LogError("ActionSkill.ProcessExecute() error : actor(" + source.name + ") has no skill !!!", source);
                yield break;
            }

            skill.target                    = actionInstance.target as Actor;
            skill.castingTime               = 0f;
            LookAtTarget(actionInstance);

            var animator                    = source.actorRes ? source.actorRes.actorAnimator : null;
            var animate                     = animator && !string.IsNullOrEmpty(skill.animName);
            var animStateHash               = 0;
            if (animate)
            {
                var skillSeq                = source.actorRes.animEvent.skillSeq;
                var processAnim             = ProcessExecuteAnimation(source, skill.animName, actionInstance.speed);
                while (processAnim.MoveNext())
                {
                    yield return processAnim.Current;
                    skill.castingTime      += Time.deltaTime;
                }
                animStateHash               = animator.currentAnimStateHash;

                // The clip's OnSkill event raises the counter when the skill is to land.
                while (skill.hasAnimEvent && skillSeq == source.actorRes.animEvent.skillSeq)
                {
                    if (actionInstance.requestStop)
                    {
                        yield break;
                    }
                    yield return null;
                    skill.castingTime      += Time.deltaTime;
                }
            }

            // The skill's process clears isUsing itself when it refuses; ProcessStop ends it if a
            // forced stop cuts it short.
            skill.isUsing                   = true;
            var processSkill                = skill.ProcessUseSkill(null, true);
            while (processSkill.MoveNext())
            {
                yield return processSkill.Current;
            }
            skill.isUsing                   = false;

            if (animate && skill.waitForAnimationEnd)
            {
                while (animator && animator.currentAnimStateHash == animStateHash && !actionInstance.requestStop)
                {
                    yield return null;
                }
            }
        }

        protected override IEnumerator  ProcessStop(ActionInstanceBase actionInstance)
        {
            var skill                       = actionInstance.arg as Skill;
            if (skill && skill.isUsing)
            {
                yield return skill.ProcessStopSkill(new Skill.Result(), true);
            }
        }
    }
}
