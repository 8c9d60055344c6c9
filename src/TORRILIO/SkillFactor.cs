/*
 * Implements a skill that applies a timed stat modifier, taken from the current skillFactor,
 * either to one target or to every scene object within targetRange of the owner. _ProcessUseSkill
 * validates the owner and target, deducts MP, and fills the shared mAffectingFactor from
 * skillFactor. It then either clones the buff template into the target's buffs or attaches a value
 * timer to the target's Add or AddMultiplied skill container. When no buff template is set,
 * OnChangeOwner subscribes OnDamaged to the owner's damage event. OnDamaged can then end the
 * effect early by clearing mAffectingFactor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using Network = NorneFen.Network;

namespace TORRILIO
{
    public class SkillFactor : Skill
    {
        /// <summary>
        /// When set, each cast delivers its effect as a clone of this template. When null, it goes
        /// through value timers, and OnChangeOwner hooks the damage event.
        /// </summary>
        public BuffFactor buff;
        public FXSet buffFxPrefab;
        public string buffExclusiveTag;
        public bool endOnDamaged;
        public bool endOnSkillDamaged;
        /// <summary>
        /// Only copied into each cloned buff's valueOp; the non-buff path picks its container from
        /// skillFactor's own valueOp instead.
        /// </summary>
        public ValueOperator factorOp = ValueOperator.Add;
        /// <summary>
        /// Name of a timer on the target to pause for the effect's duration; an empty string skips
        /// pausing.
        /// </summary>
        public string pauseTimerName = string.Empty;
        public Signal factorSignal = new Signal();
        /// <summary>
        /// Per-level factor table read by GetSkillFactor.
        /// </summary>
        public List<SkillFactorValueContainer> skillFactors = new List<SkillFactorValueContainer>();
        public SkillFactorValueContainer skillFactor = new SkillFactorValueContainer();

        /// <summary>
        /// Reused result buffer for the area search; cleared before each fill so earlier casts'
        /// targets are not hit again.
        /// </summary>
        private List<CharacterActor> mTargets = new List<CharacterActor>();
        /// <summary>
        /// One container shared by every cast and every target, so OnDamaged clearing it acts on
        /// whatever the latest cast applied through it.
        /// </summary>
        private SkillFactorValueContainer mAffectingFactor = new SkillFactorValueContainer();

        /// <summary>
        /// Cost is the factor's MP times MPScale, e.g. 20 × 1.5 = 30. It falls back to the base
        /// cost only if skillFactor has been set to null.
        /// </summary>
        public override float MP
        {
            get
            {
                var factor = skillFactor;
                if (factor == null)
                    return base.MP;

                return factor.MP * MPScale;
            }
        }

        public override SkillValueContainer skillFactorContainer
        {
            get { return skillFactor; }
        }

        /// <summary>
        /// Moves the OnDamaged subscription from the previous owner to the new one so damage to a
        /// former owner no longer ends this skill's effect. With a buff template the subscription
        /// is skipped, because the end-on-damage flags are copied onto the buff instead.
        /// </summary>
        protected override void OnChangeOwner(ITemplateInstanceBase oldOwner)
        {
            base.OnChangeOwner(oldOwner);

            if (buff == null)
            {
                if (endOnDamaged || endOnSkillDamaged)
                {
                    var oldCharacter = oldOwner as Character;
                    if (oldCharacter != null)
                        oldCharacter.onDamaged.Remove(OnDamaged);
                    var newCharacter = owner;
                    if (newCharacter != null)
                        newCharacter.onDamaged.Add(OnDamaged);
                }
            }
        }

        /// <summary>
        /// Ends the non-buff effect early when the owner takes qualifying damage, and removes its
        /// displayed signal from the owner.
        /// </summary>
        protected virtual void OnDamaged(Character character, Damage damage)
        {
            if (character == null)
                return;
            if (buff != null)
                return;
            // endOnDamaged reacts to any damage, while endOnSkillDamaged alone reacts only when
            // damage.isSkill is true. For example, a plain attack ends the effect only if
            // endOnDamaged is set.
            if ((endOnSkillDamaged && damage.isSkill) || endOnDamaged)
            {
                mAffectingFactor.ClearAffectees();
                mAffectingFactor.Reset();

                if (owner != null && factorSignal.displaySignal)
                    owner.signals.RemoveSignal(factorSignal);
            }
        }

        /// <summary>
        /// Returns null for an empty table or a negative level, and clamps levels past the end.
        /// With 3 entries, level 5 returns index 2 and level -1 returns null.
        /// </summary>
        public override SkillValueContainer GetSkillFactor(int level)
        {
            if (skillFactors.Count == 0 || level < 0)
                return null;

            return skillFactors[Mathf.Clamp(level, 0, skillFactors.Count - 1)];
        }

        /// <summary>
        /// A passive skill exits without touching result.error. Each failure sets an error code and
        /// stops before any MP is spent.
        /// </summary>
        protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime)
        {
            // 패시브형 스킬은 스킬 시전이 불가
            if (isPassive)
                yield break;

            var factor = skillFactor;
            if (owner == null || factor == null)
            {
                result.error = "InvalidSkill";
                yield break;
            }

            // selfTarget overrides any chosen target with the owner's actor.
            if (selfTarget)
                target = owner.actor;
            if (target == null)
            {
                result.error = "NoTarget";
                yield break;
            }

            var targetCharacter = target.character;
            if (targetCharacter == null)
            {
                if (!selfTarget)
                {
                    result.error = "InvalidTarget";
                    yield break;
                }

                // A self-targeted actor without a character still falls back to the owner; any
                // other target without one is rejected.
                targetCharacter = owner;
            }

            // MP is deducted before any effect is applied and is kept even if no target ends up
            // affected.
            owner.pointContainer.MP -= factor.MP * MPScale;

            // 타겟팅 타입일 경우
            if (targetRange == 0.0f)
            {
                mAffectingFactor.valueOp = factor.valueOp;
                // Copies skillFactor into the shared container before use, so every target
                // receives the same values.
                mAffectingFactor.ApplyValues(factor, true, 1.0f, 0.0f);

                ValueTimer valueTimer = null;
                BuffFactor buffFactor = null;

                // The target may adjust the base SkillDuration, so each target can get a different
                // length.
                float duration = targetCharacter.AdjustSkillDuration(factor, factor.SkillDuration);

                OnCastToTarget(targetCharacter);
                
                if (AppManager.debugMode && owner.isSelfPlayer)
                {
                    owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
                        "Target", targetCharacter.characterName,
                        "skillDuration", duration.ToString(),
                        "SkillFactor.valueOp", mAffectingFactor.valueOp.ToString(),
                        "SkillFactor", JsonDotNetHelper.ToJson(mAffectingFactor)
                    );
                }

                // The buff template takes precedence. Otherwise only Add and AddMultiplied have a
                // container to go to, and any other operator is logged and applies nothing, though
                // the pause step below still runs.
                if (buff != null)
                {
                    buffFactor = buff.Clone(mAffectingFactor, templateName, buffExclusiveTag, duration) as BuffFactor;
                }
                else if (mAffectingFactor.valueOp == ValueOperator.Add)
                {
                    valueTimer = mAffectingFactor.AffectsTo(targetCharacter.buffSkillContainer_Add, duration);
                }
                else if (mAffectingFactor.valueOp == ValueOperator.AddMultiplied)
                {
                    valueTimer = mAffectingFactor.AffectsTo(targetCharacter.buffSkillContainer_AddMul, duration);
                }
                else
                {
                    LogMon.LogError(
                        "SkillFactor._ProcessUseSkill() error : Skill(" + debugInfo +
                        ") skillFactor doesn't support except Add/AddMultiplied !!!", this);
                }

                // Carries the skill's end-on-damage flags, signal display settings and factorOp
                // onto the cloned buff before it is added to the target's buffs.
                if (buffFactor != null)
                {
                    buffFactor.endOnDamaged = endOnDamaged;
                    buffFactor.endOnSkillDamaged = endOnSkillDamaged;
                    buffFactor.displaySignal = factorSignal.displaySignal;
                    buffFactor.signalType = factorSignal.signalType;
                    buffFactor.signalSprite = factorSignal.signalSprite;
                    buffFactor.inverseTimer = factorSignal.inverseSignalTimer;
                    buffFactor.isSkillBuff = true;
                    buffFactor.valueOp = factorOp;
                    buffFactor.fxPrefab = buffFxPrefab;
                    buffFactor.AffectsTo(targetCharacter.buffs);
                }

                if (valueTimer != null)
                {
                    // Hands the timer to the owner's timer collection and shows the signal on the
                    // owner.
                    valueTimer.container = owner.timers;
                    if (factorSignal.displaySignal)
                        owner.signals.AddSignal(factorSignal);
                }

                if (!string.IsNullOrEmpty(pauseTimerName))
                {
                    // A missing timer of that name is silently skipped. A found one is paused for
                    // the adjusted duration converted from seconds.
                    var timer = targetCharacter.timers.GetTimer(pauseTimerName);
                    if (timer != null)
                    {
                        timer.Pause(TimeUtil.FromSeconds(duration));
                    }
                }
            }
            // 영역 타입일 경우
            else
            {
                mAffectingFactor.valueOp = factor.valueOp;
                mAffectingFactor.ApplyValues(factor, true, 1.0f, 0.0f);
                mTargets.Clear();
                // Gathers every scene object within targetRange of the owner's position, and each
                // one is treated as a target.
                owner.actor.scene.GetSceneObjectsInRadius(mTargets, owner.position, targetRange);

                for (var i = 0; i < mTargets.Count; ++i)
                {
                    // 타겟 공통
                    var targetEnemy = mTargets[i];
                    ValueTimer valueTimer = null;
                    BuffFactor buffFactor = null;

                    // Duration is recomputed for each target, so the same cast can last
                    // differently on each.
                    float duration = targetEnemy.character.AdjustSkillDuration(factor, factor.SkillDuration);

                    OnCastToTarget(targetEnemy.character);
                    
                    if (AppManager.debugMode && owner.isSelfPlayer)
                    {
                        owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
                            "Target", targetEnemy.character.characterName,
                            "skillDuration", duration.ToString(),
                            "SkillFactor.valueOp", mAffectingFactor.valueOp.ToString(),
                            "SkillFactor", JsonDotNetHelper.ToJson(mAffectingFactor)
                        );
                    }

                    if (buff != null)
                    {
                        buffFactor = buff.Clone(mAffectingFactor, templateName, buffExclusiveTag, duration) as BuffFactor;
                    }
                    else if (mAffectingFactor.valueOp == ValueOperator.Add)
                    {
                        valueTimer = mAffectingFactor.AffectsTo(targetEnemy.character.buffSkillContainer_Add,
                            duration);
                    }
                    else if (mAffectingFactor.valueOp == ValueOperator.AddMultiplied)
                    {
                        valueTimer = mAffectingFactor.AffectsTo(targetEnemy.character.buffSkillContainer_AddMul,
                            duration);
                    }
                    else
                    {
                        LogMon.LogError(
                            "SkillFactor._ProcessUseSkill() error : Skill(" + debugInfo +
                            ") skillFactor doesn't support except Add/AddMultiplied !!!", this);
                    }

                    if (buffFactor != null)
                    {
                        buffFactor.endOnDamaged = endOnDamaged;
                        buffFactor.endOnSkillDamaged = endOnSkillDamaged;
                        buffFactor.displaySignal = factorSignal.displaySignal;
                        buffFactor.signalType = factorSignal.signalType;
                        buffFactor.signalSprite = factorSignal.signalSprite;
                        buffFactor.inverseTimer = factorSignal.inverseSignalTimer;
                        buffFactor.isSkillBuff = true;
                        buffFactor.valueOp = factorOp;
                        buffFactor.fxPrefab = buffFxPrefab;
                        buffFactor.AffectsTo(targetEnemy.character.buffs);
                    }

                    if (valueTimer != null)
                    {
                        // 버프타이머를 타겟에 추가
                        valueTimer.container = targetEnemy.character.timers;
                        // Unlike the single-target branch, the area branch places the timer and
                        // signal on each affected target.
                        if (factorSignal.displaySignal)
                            targetEnemy.character.signals.AddSignal(factorSignal);
                    }

                    if (!string.IsNullOrEmpty(pauseTimerName))
                    {
                        var timer = targetEnemy.character.timers.GetTimer(pauseTimerName);
                        if (timer != null)
                        {
                            timer.Pause(TimeUtil.FromSeconds(duration));
                        }
                    }
                }
            }

            // Reached only after a successful cast; it clears any earlier error code.
            result.error = null;
        }
    }
}
