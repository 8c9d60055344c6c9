/*
 * Implements a skill that waits after being used and fires only when the owner next deals damage.
 * _ProcessUseSkill sets the status to Waiting and yields every frame until OnDamage moves it to
 * Used or Cancelled. OnDamage spends MP and runs UseSkillOnDamage, which can stun, drain HP and
 * apply extra damage. Because the status setter is private, only these two methods change it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;
using Network = NorneFen.Network;

namespace TORRILIO {
	public class SkillOnDamage:Skill {
		public enum SkillStatus {
			None,
			Waiting,
			Used,
			Cancelled
		}

		/// <summary>
		/// Displays drained HP on the owner and is passed to the extra damage.
		/// </summary>
		public UIDamage uiDamage;
		
		public FXSet fxDamage;
		public FXSet fxDamaged;

		/// <summary>
		/// Owner stat added to stun length and to the extra damage multiplier; Factor.None leaves
		/// that bonus at zero.
		/// </summary>
		public Factor valueFactor;
		public List<SkillOnDamageValueContainer> skillFactors = new List<SkillOnDamageValueContainer>();
		public SkillOnDamageValueContainer skillFactor = new SkillOnDamageValueContainer();

		private SkillStatus mSkillStatus;

		public SkillStatus skillStatus {
			get {
				return mSkillStatus;
			}
			// The change is logged only when CheckUpdateData reports an update and the owner's
			// actor has debug enabled.
			private set {
				var oldValue = mSkillStatus;
				if(this.CheckUpdateData<SkillStatus>(string.Empty, ref mSkillStatus, value)) {
					if(owner != null && owner.actor != null && owner.actor.debug)
						LogMon.Log(string.Format("SkillOnDamage.set_skillStatus : {0} -> {1} ({2})", oldValue, mSkillStatus, owner.debugInfo));
				}
			}
		}

		public override float MP {
			get {
				var factor = skillFactor;
				if(factor == null)
					return base.MP;

				return factor.MP * MPScale;
			}
		}
		public override SkillValueContainer skillFactorContainer {
			get { return skillFactor; }
		}
		public override SkillValueContainer GetSkillFactor(int level) {
			if(skillFactors.Count == 0 || level < 0)
				return null;

			return skillFactors[Mathf.Clamp(level, 0, skillFactors.Count - 1)];
		}

		/// <summary>
		/// Moves the action hook from the previous owner's actor to the new one, so a former
		/// owner's actions stop reaching this skill.
		/// </summary>
		protected override void OnChangeOwner(ITemplateInstanceBase oldOwner) {
			base.OnChangeOwner(oldOwner);

			{
				var oldCharacter = oldOwner as Character;
				if(oldCharacter != null && oldCharacter.actor != null)
					oldCharacter.actor.onExecutedAction.Remove(OnExecutedAction);
			}
			{
				if(owner != null && owner.actor != null)
					owner.actor.onExecutedAction.Add(OnExecutedAction);
			}
		}

		protected virtual void OnExecutedAction(ActionInstanceBase actionInstance) {

		}

		/// <summary>
		/// Does nothing while the target is dead, the cooldown is running or the skill is unusable;
		/// the status then stays Waiting. While waiting, an owner who lacks MP cancels the skill
		/// instead of firing it.
		/// </summary>
		public void OnDamage(Character targetCharacter, ref Damage damage) {
			if(targetCharacter.status == CharacterStatus.Dead)
				return;

			if(!passedCoolTime || !isUsable)
				return;

			if(skillStatus == SkillStatus.Waiting) {
				if(owner.pointContainer.MP < MP)
					skillStatus = SkillStatus.Cancelled;
				else {
					UseSkillOnDamage(targetCharacter, ref damage);
					skillStatus = SkillStatus.Used;
				}
			}
		}

		protected virtual void UseSkillOnDamage(Character targetCharacter, ref Damage damage) {
			if(owner.actor.debug)
				LogMon.Log("SkillOnDamage.UseSkillOnDamage() : skill (" + templateName + ")");

			// The cooldown starts before the cost and effects are applied.
			PlayCoolTime();

			owner.pointContainer.MP -= MP;

			var factor = skillFactor;
			float factorValue = 0.0f;
			if(owner != null && valueFactor != Factor.None)
				owner.GetFactorValue(valueFactor, out factorValue);

			OnCastToTarget(targetCharacter);
			
			if(factor.Stun > 0.0f) {
				float random = UnityEngine.Random.Range(0.0f, 1.0f);
				var resultStun = factor.Stun + factorValue;
				
				var suffix = string.Empty;
				// Random is drawn from 0 to 1, so a StunDefense of 0.3 blocks about 30% of stuns
				// and 0 never blocks. A blocked stun is only tagged ".Defense" in the log.
				if(random >= targetCharacter.factorContainer.StunDefense)
					targetCharacter.actor.SetStun(true, resultStun);
				else
					suffix = ".Defense";

				if(AppManager.debugMode && owner.isSelfPlayer)
					owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName + suffix,
						"Stun", factor.Stun.ToString(),
						"SkillValue", factorValue.ToString(),
						"Random", random.ToString(),
						"Result Stun", resultStun.ToString()
					);
			}

			if(factor.HPDrain > 0.0f) {
				// 타겟에 HP drain 감소 계수를 Debuff에서 가져온다
				float targetDebuffDefenseApplyMul = 1.0f;
				if(targetCharacter.factorContainer.DebuffDefense > 0.0f)
					targetDebuffDefenseApplyMul = 1.0f - (targetCharacter.factorContainer.DebuffDefense * 0.01f);

				var basePhysicalDamage = damage.basePhysicalDamage;
				// For example, 100 base physical damage × 0.1 HPDrain × 0.8 restores 8 HP to the
				// owner.
				var resultHPDrain = basePhysicalDamage * factor.HPDrain * targetDebuffDefenseApplyMul;

				if(AppManager.debugMode && owner.isSelfPlayer)
					damage.AddLogValues(owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
						"HPDrain", factor.HPDrain.ToString(),
						"TargetDebuffDefense", targetCharacter.factorContainer.DebuffDefense.ToString(),
						"ResultDrainHP", resultHPDrain.ToString()
					));

				owner.pointContainer.HP += resultHPDrain;
				if(uiDamage != null && owner.actor.uiObject != null)
					owner.actor.uiObject.PlayDamage(null, uiDamage, -resultHPDrain);
			}

			if(factor.DamageScale > 0.0f) {
				// The factor value raises the scale proportionally, e.g. 0.5 × (1 + 0.2) = 0.6.
				float totalScale = factor.DamageScale * ( 1.0f + factorValue );
				
				if(AppManager.debugMode && owner.isSelfPlayer)
					damage.AddLogValues(owner.AddSystemLog(Network.NetworkSystemLogLevel.Debug, "Combat", templateName,
						"DamageScale", totalScale.ToString()
					));

				// The extra hit reuses the attacker and target recorded in the damage, with a base
				// multiplier of 1.
				ActionAttack.ApplyDamage(damage.attacker as CharacterActor, damage.target as CharacterActor, 1.0f, totalScale, uiDamage: uiDamage, isSkill: true);
			}

			if(fxDamage != null && owner.actor.actorRes.fxSlots != null)
				owner.actor.actorRes.PlayFX(fxDamage, Quaternion.identity, fxDamage.attach, owner.actor.scaledRadius);
			
			if(fxDamaged != null && targetCharacter.actor.actorRes.fxSlots != null)
				targetCharacter.actor.actorRes.PlayFX(fxDamaged, Quaternion.identity, fxDamaged.attach, targetCharacter.actor.scaledRadius * 1.5f);
		}

		protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime) {
			result.error = null;
			// Only OnDamage can move the status out of Waiting, so this coroutine stays here until
			// the owner deals qualifying damage.
			skillStatus = SkillStatus.Waiting;
			
			while(skillStatus == SkillStatus.Waiting)
				yield return null;

			if(skillStatus == SkillStatus.Used)
				result.error = null;
			else
				result.error = "Cancelled";

			// Resetting to None keeps OnDamage from firing again until the next use.
			skillStatus = SkillStatus.None;
		}
	}
}
