/*
 * Runs a character's basic attack as a coroutine and resolves the damage each hit deals.
 * ProcessExecute repeats the "Attack" animation while IsAttackable passes. Each change of the
 * animation event counter damageSeq calls the five-argument ApplyDamage. That overload computes a
 * Damage and either applies it at once or hands it to a projectile's onReached list. The
 * one-argument ApplyDamage takes HP, runs on-damage skills and hooks, plays sound, FX and UI, then
 * feeds any reflection back through ApplyReflectionDamage into the same path. ProcessStop plays
 * "StopAttack" and waits for the attack animation to end.
 */
namespace TORRILIO
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using System;
    using NorneFen;
    using NorneFen.GDK;
    using NorneFen.FX;

    /*
    * @brief Attack
    */
    public class ActionAttack : Action
    {
        /// <summary>
        /// Multiplier on target.scaledRadius that sets the size of each hit FX played in
        /// ApplyDamage; a target with scaled radius 2 gets FX sized 3.
        /// </summary>
        public const float                  DAMAGE_FX_SCALE     = 1.5f;
        /// <summary>
        /// Chance that a hit gets a debug system log when none was passed in, in debug mode, for
        /// the self player's hits; Random.Range(0, 1) &lt;= 0.333 passes about one hit in three.
        /// </summary>
        public const float                  DAMAGE_DEBUG_RATE   = 0.333f;
        public override ActionType          actionType
        {
            get
            {
                return ActionType.Attack;
            }
        }

        /// <summary>
        /// Builds a Damage from the two characters, the elapsed time and the skill flag, scales it
        /// and attaches the given UI prefab, which may be null so the resolve step picks one. If
        /// the source has an attackProjectile and both actors have fxSlots, a projectile clone
        /// flies from source slots to target slots and this method does not apply the damage; it is
        /// left to damage.OnReachedProjectile on the projectile's onReached list. Otherwise the
        /// one-argument overload applies it at once.
        /// </summary>
        public static void ApplyDamage(CharacterActor source, CharacterActor target, float damageTime, float damageScale, UIDamage uiDamage, bool isSkill, NorneFen.Network.NetworkSystemLog systemLog = null)
        {
            var damage                      = CombatHelper.CalcDamage(source.character, target.character, damageTime, isSkill);
            // A debug log is only made here when the caller passed none, so an existing log is
            // never replaced.
            if (systemLog == null && AppManager.debugMode && source.character.isSelfPlayer && UnityEngine.Random.Range(0f, 1f) <= DAMAGE_DEBUG_RATE)
            {
                systemLog                   = source.character.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Debug, "Combat", "NormalAttack");
            }
            if (systemLog != null)
            {
                damage.AddLogValues(systemLog);
            }
            // ProcessExecute passes 1, which leaves the value unchanged; a scale of 0.5 on a
            // resultDamage of 40 gives 20.
            damage.resultDamage            *= damageScale;
            damage.uiDamage                 = uiDamage;
            if (source.actorRes.attackProjectile && source.actorRes.fxSlots && target.actorRes.fxSlots)
            {
                var projectile              = source.actorRes.attackProjectile.PlayClone(source.actorRes.fxSlots, target.actorRes.fxSlots);
                damage.projectilePrefab     = source.actorRes.attackProjectile;
                damage.projectile           = projectile;
                // The projectile is in debug mode when either actor is.
                projectile.debug            = source.debug || target.debug;
                projectile.onReached.Add(damage.OnReachedProjectile);
            }
            else
            {
                ApplyDamage(damage);
            }
        }

        /// <summary>
        /// Resolves a computed Damage on its target and disposes it on both exits, early and final,
        /// so callers must not use the Damage after this returns. On-damage skills and the two
        /// character hooks take the Damage by ref, so later steps read whatever they leave in it.
        /// Reflection runs last, before disposal, because ApplyReflectionDamage reads this Damage's
        /// projectile fields.
        /// </summary>
        public static void ApplyDamage(Damage damage)
        {
            var attacker                    = damage.attacker;
            var attackerChar                = attacker ? attacker.character : null;
            var target                      = damage.target;
            var uiDamage                    = damage.uiDamage;
            var projectile                  = damage.projectile;
            // With no target nothing is applied: no aggro, HP change, FX or UI, only disposal.
            if (!target)
            {
                damage.Dispose();
                return;
            }
            if (target && target.character.showDebugString)
            {
                target.character.debugString = "Damaged";
            }
            if (attacker)
            {
                // Aggro is added before the unbeatable check, so an unbeatable target still gains
                // aggro, and the amount is resultDamage as computed, before any on-damage skill
                // changes it.
                target.character.AddAggroPoint(attacker, damage.resultDamage);
            }
            if (target.character.unbeatable)
            {
                if (attackerChar && attackerChar.showDebugString)
                {
                    attackerChar.debugString     = "Target is unbeatable.";
                }
            }
            else
            {
                // HP is taken here, before the on-damage skills run, so changes they make to
                // resultDamage reach the animation check, hooks, crit callbacks and UI number but
                // not this subtraction.
                target.character.pointContainer.HP -= damage.resultDamage;
            }

            // ON_DAMAGE_SKIL
            if (!damage.isSkill && attackerChar && target.character.status != CharacterStatus.Dead)
            {
                // Reached only for damage that is not from a skill, with an attacking character
                // and a target not Dead after the HP change; so skill damage never triggers
                // further on-damage skills.
                for (int i = 0; i < attackerChar.damageSkills.Count; i++)
                {
                    var skillOnDamage       = attackerChar.damageSkills[i];
                    skillOnDamage.OnDamage(target.character, ref damage);
                }
    
                // Equipments
                if (attackerChar.skillEquipments)
                {
                    // Each equipment slot is checked; empty slots, items that are not ItemSkill
                    // and skills that are not SkillOnDamage are skipped by the null tests.
                    for (int i = 0; i < attackerChar.skillEquipments.slotCount; i++)
                    {
                        var itemSkill       = attackerChar.skillEquipments.GetItem(i) as ItemSkill;
                        var skillOnDamage   = itemSkill ? itemSkill.skill as SkillOnDamage : null;
                        if (skillOnDamage)
                        {
                            skillOnDamage.OnDamage(target.character, ref damage);
                        }
                    }
                }
            }

            // The hit reaction plays only for positive damage on an Idle target, so it does not
            // cut into another running action; zero or negative damage plays nothing.
            if (damage.resultDamage > 0 && target.actorRes.actorAnimator && target.actorRes.actorAnimator.currentActionName == "Idle")
            {
                target.actorRes.actorAnimator.ExecuteAction("Damaged");
            }

            if (attackerChar)
            {
                // The attacker's OnDamage runs before the target's OnDamaged, both by ref, so the
                // target's hook sees what the attacker's hook left.
                attackerChar.OnDamage(target.character, ref damage);
                target.character.OnDamaged(attackerChar, ref damage);
            }

            // DAMAGE_FX
            var fxRot                       = Quaternion.identity;
            // FX rotation falls back in order: the projectile's rotation, then the direction from
            // attacker to target, then identity when there is no attacker.
            if (projectile)
            {
                fxRot                       = projectile.transform.rotation;
            }
            else if (attacker)
            {
                // Equal positions give a zero vector, which has no direction for LookRotation, so
                // the target's backward direction is used instead.
                if (target.position == attacker.position)
                {
                    fxRot                   = Quaternion.LookRotation(target.rotation * Vector3.back);
                }
                else
                {
                    fxRot                   = Quaternion.LookRotation(target.position - attacker.position);
                }
            }
            if (target.actorRes && target.actorRes.audioDamaged)
            {
                SoundManager.instance.PlaySound(target.actorRes.audioDamaged, "Damage", attachType: SoundManager.SoundAttachType.TargetPosition, target: target.actorRes.transform);
            }

            if (damage.isCriticalHit)
            {
                if (attackerChar)
                {
                    // The camera punch plays only when the self player is the attacker or the
                    // target.
                    if (attackerChar.isSelfPlayer || target.character.isSelfPlayer)
                    {
                        if (D.cameraPunchTweener)
                        {
                            D.cameraPunchTweener.Play();
                        }
                    }
                }
                if (attacker)
                {
                    attacker.OnCriticalDamage(target, damage.resultDamage);
                }
                target.OnCriticalDamage(attacker, damage.resultDamage);
                // UI prefab fallback: the one passed in, then the target's damagedCritical, then
                // the attacker's damageCritical; if all are null no number is shown.
                if (!uiDamage)
                {
                    uiDamage                = target.actorRes.damagedCritical;
                    if (!uiDamage && attacker)
                    {
                        uiDamage            = attacker.actorRes.damageCritical;
                    }
                }
                if (attacker && attacker.actorRes && attacker.actorRes.damageCriticalFX)
                {
                    target.actorRes.PlayFX(attacker.actorRes.damageCriticalFX, fxRot, false, target.scaledRadius * DAMAGE_FX_SCALE);
                }
                if (target.actorRes.damagedCriticalFX)
                {
                    target.actorRes.PlayFX(target.actorRes.damagedCriticalFX, fxRot, false, target.scaledRadius * DAMAGE_FX_SCALE);
                }
            }
            else
            {
                if (attacker)
                {
                    attacker.OnNormalDamage(target, damage.resultDamage);
                }
                target.OnNormalDamaged(attacker, damage.resultDamage);
                if (!uiDamage)
                {
                    // A miss picks the miss prefabs, target first and attacker second, in place of
                    // the normal ones.
                    uiDamage                = damage.isMissed ? target.actorRes.damagedMiss : target.actorRes.damagedNormal;
                    if (!uiDamage && attacker)
                    {
                        uiDamage            = damage.isMissed ? attacker.actorRes.damageMiss : attacker.actorRes.damageNormal;
                    }
                }
                if (attacker && attacker.actorRes.damageNormalFX)
                {
                    target.actorRes.PlayFX(attacker.actorRes.damageNormalFX, fxRot, false, target.scaledRadius * DAMAGE_FX_SCALE);
                }
                if (target.actorRes.damagedNormalFX)
                {
                    target.actorRes.PlayFX(target.actorRes.damagedNormalFX, fxRot, false, target.scaledRadius * DAMAGE_FX_SCALE);
                }
            }

            // Damage UI
            if (uiDamage)
            {
                // The last argument marks the number as magical whenever any magical damage is
                // part of the hit.
                target.uiObject.PlayDamage(attackerChar, uiDamage, damage.resultDamage, damage.magicalDamage > 0);
            }

            // REFLECTION
            if (damage.reflectionDamage > 0)
            {
                // Reflection shows as a negated number on the target's UI with the extra flag set,
                // plus a shared FX at the target's slots, before the reflected damage is applied.
                if (FXPrefabManager.instance.uiDamageReflection)
                {
                    target.uiObject.PlayDamage(attackerChar, FXPrefabManager.instance.uiDamageReflection, -damage.reflectionDamage, damage.magicalDamage > 0, true);
                }
                if (FXPrefabManager.instance.fxReflection)
                {
                    FXPrefabManager.instance.fxReflection.PlayClone(target.actorRes.fxSlots);
                }
                // Must run before the Dispose below, since the reflection reads this Damage's
                // projectile prefab and live projectile.
                ApplyReflectionDamage(damage);
            }

            damage.Dispose();
        }

        /// <summary>
        /// Computes reflected damage with CombatHelper and takes attacker and target from that
        /// result. When the source Damage had both a projectile prefab and a live projectile and
        /// the target has fxSlots, a clone starts at the first projectile's current position and
        /// flies to the target, with damage left to onReached. Otherwise the result goes straight
        /// into ApplyDamage(Damage), which runs its own reflection step again if this result's
        /// reflectionDamage is above zero.
        /// </summary>
        public static void ApplyReflectionDamage(Damage sourceDamage)
        {
            var damage                      = CombatHelper.CalcReflectionDamage(sourceDamage);
            var source                      = damage.attacker;
            var target                      = damage.target;
            if (sourceDamage.projectilePrefab && target.actorRes.fxSlots && sourceDamage.projectile)
            {
                var projectile              = sourceDamage.projectilePrefab.PlayClone(sourceDamage.projectile.transform.position, target.actorRes.fxSlots);
                damage.projectilePrefab     = source.actorRes.attackProjectile;
                damage.projectile           = projectile;
                projectile.debug            = source.debug || target.debug;
                projectile.onReached.Add(damage.OnReachedProjectile);
            }
            else
            {
                ApplyDamage(damage);
            }
        }

        /// <summary>
        /// Requires both actors to be CharacterActors in a scene and the source not already
        /// attacking this same target; then IsAttackable with hitRange false and no reason logging.
        /// </summary>
        public override bool IsExecutable(ActorBase source, ActorBase target, object arg)
        {
            if (source as CharacterActor == null || target as CharacterActor == null)
            {
                return false;
            }
            if (!source.scene || !target.scene)
            {
                return false;
            }
            // Only one attack action is possible per target.
            if (source.currentAction != null && (source.currentAction.action as Action).actionType == ActionType.Attack
                                             && source.currentAction.target == target)
            {
                return false;
            }
            return IsAttackable(source as Actor, target as Actor, false);
        }

        /// <summary>
        /// A missing target counts as attackable; the damage step in ProcessExecute tests target
        /// itself. Checks run in order: Normal status, target in a scene and targettable, target
        /// visible, target in attack range (hitRange passed through). The first failure returns
        /// false. Reasons are written to debugString only when logReason is asked for and both
        /// debug mode and showDebugString are on.
        /// </summary>
        protected bool IsAttackable(Actor source, Actor target, bool hitRange, bool logReason = false)
        {
            if (!target)
            {
                return true;
            }
            var character                   = source.character;
            if (!AppManager.debugMode || !character.showDebugString)
            {
                logReason                   = false;
            }
            if (character && character.status != CharacterStatus.Normal)
            {
                if (logReason)
                {
                    source.character.debugString = "Failed Attak(" + character.status + ")";
                }
                return false;
            }
            if (!target.scene || target.unTargettable)
            {
                if (logReason)
                {
                    source.character.debugString = "Failed Attak(noScene/unTargettgable)";
                }
                return false;
            }
            if (!source.character.IsVisible(target.position, target.scaledRadius))
            {
                if (logReason)
                {
                    source.character.debugString = "Failed Attak(invisible)";
                }
                return false;
            }
            if (!source.character.IsInAttackableRange(target, hitRange))
            {
                if (logReason)
                {
                    source.character.debugString = "Failed Attak(AttackRange)";
                }
                return false;
            }
            if (logReason)
            {
                source.character.debugString = "Attack OK";
            }
            return true;
        }

        // ################################################
        // # Sequence
        // ################################################
        protected override IEnumerator ProcessExecute(ActionInstanceBase actionInstance)
        {
            // Both actors are cast without checks; IsExecutable has already required them to be
            // CharacterActors.
            var source                      = actionInstance.source     as CharacterActor;
            var target                      = actionInstance.target     as CharacterActor;
            var sourceController                       = source.character.controller;
            var pushTarget                  = Vector3.zero;
            var animElapsed                 = 0f;

            if (!source.actorRes.actorAnimator)
            {
                LogMon.LogError("ActionAttack.ProcessExecute() error : character('" + source.name + "') has no actorAnimator !!!", source);
                yield break;
            }

            LookAtTarget(actionInstance);
            var firstAttack                 = true;
            // Snapshot of the animation event counter; a hit is detected when the counter differs
            // from this value, so each change deals one damage.
            int damageSeq                   = source.actorRes.animEvent.damageSeq;
            // The first pass checks range with hitRange false and later passes with true, so
            // starting and continuing the attack can use different range rules.
            while (!actionInstance.requestStop && IsAttackable(source, target, !firstAttack))
            {
                // The attack ends as soon as the controller reports a next attack skill.
                if (sourceController && sourceController.GetNextAttackSkill())
                {
                    break;
                }
                firstAttack                 = false;
                if (target)
                {
                    var castDirection = target.position;
                    castDirection.y           = source.position.y;
                    source.LookAt(castDirection);
                }
                // Speed is reread each cycle, so a change to attackAnimSpeed takes effect on the
                // next swing.
                actionInstance.speed        = source.character.attackAnimSpeed;

                var processAnim             = ProcessExecuteAnimation(source, "Attack", actionInstance.speed);
                // The animation coroutine is stepped by hand so animElapsed keeps growing and
                // forceStop can cut it short.
                while (processAnim.MoveNext() && !actionInstance.forceStop)
                {
                    yield return processAnim.Current;
                    animElapsed            += Time.deltaTime;
                }

                // Sound On Attack
                if (source && source.actorRes.audioDamage)
                {
                    SoundManager.instance.PlaySound(source.actorRes.audioDamage, "Damage", attachType: SoundManager.SoundAttachType.TargetPosition, target: source.actorRes.transform);
                }

                // Wait for attack animation
                var animStateHash           = source.actorRes.actorAnimator.currentAnimStateHash;
                // One swing lasts until the animator leaves the state it was in when the swing
                // started.
                while (source.actorRes.actorAnimator.currentAnimStateHash == animStateHash && !actionInstance.forceStop)
                {
                    yield return null;
                    animElapsed            += Time.deltaTime;

                    // clear queue
                    if (actionInstance.requestStop)
                    {
                        // Only the inner loop breaks; the outer condition then sees requestStop
                        // and the action ends.
                        break;
                    }

                    // DAMAGE
                    if (damageSeq == source.actorRes.animEvent.damageSeq)
                    {
                        continue;
                    }

                    // The snapshot is updated before the range check, so a change that fails the
                    // check is used up and not retried.
                    damageSeq               = source.actorRes.animEvent.damageSeq;

                    // With hitRange true and logging on; the push, if needed, happens before the
                    // damage.
                    if (IsAttackable(source, target, true, true) && target)
                    {
                        if (source.character.NeedPush(target, ref pushTarget))
                        {
                            target.PushTo(pushTarget);
                        }

                        // animElapsed is the time since the last damage event or since the swing
                        // began, passed as damageTime.
                        ApplyDamage(source, target, animElapsed, 1f, null, false);

                        // lastAttackTime is set only while the target still has HP after the hit.
                        if (target.character.pointContainer.HP > 0)
                        {
                            source.character.lastAttackTime = Time.time;
                        }
                    }

                    // Reset on every damage event, whether or not damage landed.
                    animElapsed             = 0f;
                }
            }
        }

        /// <summary>
        /// Winds the attack down. A forced stop ends at once. Otherwise, out of range, the
        /// animator's speed is tripled (1 becomes 3, and this method does not restore it) before
        /// "StopAttack" runs. Then it waits for the "Attack" state to change, or logs when another
        /// animation is playing.
        /// </summary>
        protected override IEnumerator ProcessStop(ActionInstanceBase actionInstance)
        {
            if (actionInstance.source.debug)
            {
                LogMon.Log("ActionAttack.ProcessStop() : actionInstance(" + actionInstance.debugInfo + ")", actionInstance.source);
            }

            if (actionInstance.forceStop)
            {
                yield break;
            }

            var sourceActor                 = actionInstance.source as Actor;
            if (!sourceActor || !sourceActor.actorRes || !sourceActor.actorRes.actorAnimator)
            {
                yield break;
            }

            var animator                    = sourceActor.actorRes.actorAnimator;
            if (!sourceActor.character.IsInAttackableRange(actionInstance.target as Actor))
            {
                animator.animationSpeed    *= 3;
            }
            animator.ExecuteAction("StopAttack");
            if (animator.currentAnimName == "Attack")
            {
                if (actionInstance.source.debug)
                {
                    LogMon.Log("ActionAttack.ProcessStop() : waiting animation end, actionInstance(" + actionInstance.debugInfo + ")", actionInstance.source);
                }
                var animStateHash           = sourceActor.actorRes.actorAnimator.currentAnimStateHash;
                while (sourceActor.actorRes.actorAnimator.currentAnimStateHash == animStateHash && !actionInstance.forceStop)
                {
                    yield return null;
                }
            }
            else
            {
                LogMon.Log("ActionAttack.ProcessStop() : animation different (" + animator.currentAnimName + "), actionInstance(" + actionInstance.debugInfo + ")", actionInstance.source);
            }

            if (actionInstance.source.debug)
            {
                LogMon.Log("ActionAttack.ProcessStop() : animation ended, actionInstance (" + actionInstance.debugInfo + ")", actionInstance.source);
            }
        }
    }
}
