/*
 * Implements a skill that damages or heals HP, either on one target or on every scene object
 * within targetRange of the owner. With zero SkillDuration, _ProcessUseSkill builds a pooled
 * container with the full amount, applies it at once and returns it to the pool. Otherwise it
 * applies skillFactor through a pooled container for that duration, with one pooled
 * SkillPointTimer per target. Each timer changes HP every frame and returns itself and the
 * container to the pool when done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using Network = NorneFen.Network;

namespace TORRILIO
{
    public class SkillPoint : Skill
    {
        /// <summary>
        /// Chooses subtraction for the instant amount and for the timers' direction; false heals.
        /// </summary>
        public bool isDamage;
        public List<SkillPointValueContainer> skillPoints = new List<SkillPointValueContainer>();
        public SkillPointValueContainer skillFactor = new SkillPointValueContainer();

        /// <summary>
        /// Reused result buffer for the area search, cleared before each fill.
        /// </summary>
        private List<CharacterActor> mTargets = new List<CharacterActor>();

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
        /// Returns null for an empty table or a negative level, and clamps levels past the end;
        /// with 2 entries, level 4 returns index 1.
        /// </summary>
        public override SkillValueContainer GetSkillFactor(int level)
        {
            if (skillPoints.Count == 0 || level < 0)
                return null;

            return skillPoints[Mathf.Clamp(level, 0, skillPoints.Count - 1)];
        }

        /// <summary>
        /// Errors set a code and return before MP is spent. A self-targeted actor without a
        /// character falls back to the owner.
        /// </summary>
        protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime)
        {
            var factor = skillFactor;
            if (owner == null || factor == null)
            {
                result.error = "InvalidSkill";
                yield break;
            }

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

                targetCharacter = owner;
            }

            // The full cost is spent before any effect, even if the area search finds nobody.
            owner.pointContainer.MP -= MP;

            // 지속시간이 0일 경우
            if (factor.SkillDuration == 0.0f)
            {
                var value = ObjectPoolManager.New<SkillPointValueContainer>(int.MaxValue);
                value.Reset();

                if (isDamage)
                    value.valueOp = ValueOperator.Substract;
                else
                    value.valueOp = ValueOperator.Add;

                value.HP = factor.HP;
                // For example, HP 50 plus 100 physical damage × HPScale 0.5 gives 100 applied at
                // once.
                value.HP += owner.factorContainer.PhysicalDamage * factor.HPScale;

                // 타겟팅 공격일 경우
                if (targetRange == 0.0f)
                {
                    OnCastToTarget(targetCharacter);
                    targetCharacter.pointContainer.ApplyValues(value, false);
                }
                // 영역공격일 경우
                else
                {
                    mTargets.Clear();
                    owner.actor.scene.GetSceneObjectsInRadius(mTargets, owner.position, targetRange);
                    for (var i = 0; i < mTargets.Count; ++i)
                    {
                        var targetEnemy = mTargets[i];
                        OnCastToTarget(targetEnemy.character);
                        // Every area target receives the same pooled amount.
                        targetEnemy.character.pointContainer.ApplyValues(value, false);
                    }
                }
                
                if (AppManager.debugMode && owner.isSelfPlayer)
                {
                    // The log always names the chosen target, even in the area case.
                    owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
                        "Target", targetCharacter.characterName,
                        "skillPoint.HP", factor.HP.ToString(),
                        "skillPoint.HPScale", factor.HPScale.ToString(),
                        "owner.PhysicalDamage", owner.factorContainer.PhysicalDamage.ToString(),
                        "HP", value.HP.ToString()
                    );
                }
                
                // The container is cleared and returned to the pool here, so nothing may keep a
                // reference to it after this point.
                value.Reset();
                ObjectPoolManager.Return(value);
            }
            // 지속시간이 0이 아닐 경우 < 타이머 걸어서 초마다 처리
            else
            {
                var skillPointValue = ObjectPoolManager.New<SkillPointValueContainer>(int.MaxValue);
                skillPointValue.Reset();
                // One container carries the factor for the whole duration. In the area case, all
                // targets share it and each gets its own timer.
                skillPointValue.ApplyValues(factor, true, 1.0f, 0.0f);

                // 타겟팅 공격일 경우
                if (targetRange == 0.0f)
                {
                    var timer = ObjectPoolManager.New<SkillPointTimer>(int.MaxValue);
                    timer.Clear();
                    timer.isDamage = isDamage;
                    // Spreads the flat HP across the duration and adds the stat term per second.
                    // For example, 60 HP over 3 s plus 100 × 0.1 gives 30 HP per second.
                    timer.HPPerSecond = factor.HP / factor.SkillDuration;
                    timer.HPPerSecond += owner.factorContainer.PhysicalDamage * factor.HPScale;
                    
                    if (AppManager.debugMode && owner.isSelfPlayer)
                    {
                        owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
                            "Target", targetCharacter.characterName,
                            "skillPoint.HP", factor.HP.ToString(),
                            "skillPoint.HPScale", factor.HPScale.ToString(),
                            "skillPoint.SkillDuration", factor.SkillDuration.ToString(),
                            "owner.PhysicalDamage", owner.factorContainer.PhysicalDamage.ToString(),
                            "timer.isDamage", isDamage.ToString(),
                            "timer.HPPerSecond", timer.HPPerSecond.ToString(),
                            "HP", skillPointValue.HP.ToString()
                        );
                    }

                    // The timer handed here drives the per-frame HP change and, on completion,
                    // returns the pooled container.
                    skillPointValue.AffectsTo(targetCharacter.pointContainer, factor.SkillDuration, timer);
                }
                // 영역공격일 경우
                else
                {
                    mTargets.Clear();
                    owner.actor.scene.GetSceneObjectsInRadius(mTargets, owner.position, targetRange);
                    for (var i = 0; i < mTargets.Count; ++i)
                    {
                        var targetEnemy = mTargets[i];

                        var timer = ObjectPoolManager.New<SkillPointTimer>(int.MaxValue);
                        timer.Clear();
                        timer.isDamage = isDamage;
                        timer.HPPerSecond = factor.HP / factor.SkillDuration;
                        timer.HPPerSecond += owner.factorContainer.PhysicalDamage * factor.HPScale;
                        
                        if (AppManager.debugMode && owner.isSelfPlayer)
                        {
                            owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
                                "Target", targetEnemy.character.characterName,
                                "skillPoint.HP", factor.HP.ToString(),
                                "skillPoint.HPScale", factor.HPScale.ToString(),
                                "skillPoint.SkillDuration", factor.SkillDuration.ToString(),
                                "owner.PhysicalDamage", owner.factorContainer.PhysicalDamage.ToString(),
                                "timer.isDamage", isDamage.ToString(),
                                "timer.HPPerSecond", timer.HPPerSecond.ToString(),
                                "HP", skillPointValue.HP.ToString()
                            );
                        }

                        skillPointValue.AffectsTo(targetEnemy.character.pointContainer, factor.SkillDuration, timer);
                    }
                }
            }

            result.error = null;
        }
    }
}
