/*
 * Attack skill that damages either one target or every character actor within targetRange of the
 * owner. Per-level entries in skillFactors are chosen by GetSkillFactor and applied to skillFactor
 * by the base level change. skillFactor then supplies the MP cost and damage scale.
 * _ProcessUseSkill runs inside the base ProcessUseSkill: it charges MP, optionally fixes
 * castingTime, and then for each hit applies damage, target FX and an optional debug log.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.FX;
using NorneFen.Network;

namespace TORRILIO
{
	public class SkillAttack :	Skill
	{
		public List<SkillAttackValueContainer> skillFactors = new List<SkillAttackValueContainer>();

		public SkillAttackValueContainer skillFactor = new SkillAttackValueContainer();
		public float				fixedDamageTime;
		public Factor 				additionalFactor;
		public UIDamage				uiDamage;
		public FXSet				damageFX;

		/// <summary>
		/// Reused buffer for area hits, cleared at the start of each cast.
		/// </summary>
		private List<CharacterActor> mTargets = new List<CharacterActor>();

		public override bool isAttackSkill
		{
			get { return true; }
		}

		public override float MP 
		{ 
			get 
			{
				var factor = this.skillFactor;
				return factor != null ? factor.MP * MPScale : base.MP;
			} 
		}

		public override SkillValueContainer skillFactorContainer { get { return this.skillFactor; } }

		public override SkillValueContainer GetSkillFactor(int level)
		{
			if (this.skillFactors.Count == 0 || level < 0)
			{
				return null;
			}
			// Levels past the list reuse the last entry: with 3 entries, level 7 reads entry 2.
			return this.skillFactors[Mathf.Clamp(level, 0, this.skillFactors.Count-1)];
		}

		protected override IEnumerator _ProcessUseSkill(Result result, bool playCoolTime)
		{
			var factor = this.skillFactor;
			if (!this.owner || factor == null)
			{
				result.error = "InvalidSkill";
				yield break;
			}

			// With no target character, a self-targeted skill falls back to the owner. Any other
			// skill fails with "NoTarget".
			var targetCharacter = this.target ? this.target.character : null;
			if (!targetCharacter)
			{
				if (!this.selfTarget)
				{
					result.error = "NoTarget";
					yield break;
				}
				else
				{
					targetCharacter = this.owner;
				}
			}

			// MP is charged only after the owner, factor and target checks pass.
			this.owner.pointContainer.MP -= this.MP;

			if (this.fixedDamageTime > 0.0f)
			{
				this.castingTime = this.fixedDamageTime;
			}

			// Added to the factor's DamageScale, so 1.5 plus a factor value of 0.3 gives 1.8. If
			// the owner lacks the factor, this stays 0 and a warning is logged.
			float additionalDamageScale = 0.0f;
			if (this.additionalFactor != Factor.None)
			{
				if (!this.owner.GetFactorValue(this.additionalFactor, out additionalDamageScale))
				{
					LogMon.LogWarning("SkillAttack._ProcessUseSkill() warning : owner doesn't have factor '" + this.additionalFactor.ToString() + "' !!!");
				}
			}

			// A targetRange of 0 means a single-target hit. Any other value hits everything the
			// scene returns within that radius of the owner.
			if (this.targetRange == 0.0f)
			{
				Vector3 dir = (targetCharacter.actor.position - owner.position).normalized;
				var rot = Quaternion.LookRotation(dir, Vector3.up);
				float damageScale = factor.DamageScale + additionalDamageScale;

				NetworkSystemLog log = null;

				OnCastToTarget(targetCharacter);

				// The system log is only created for the self player in debug mode, and is passed
				// on so ApplyDamage can record into it.
				if (AppManager.debugMode && owner.isSelfPlayer)
				{
					log = owner.AddSystemLog(NetworkSystemLogLevel.Debug, "Combat", templateName, "Target", targetCharacter.characterName, "DamageScale", damageScale.ToString());
				}

				ActionAttack.ApplyDamage(this.owner.actor, targetCharacter.actor, this.castingTime, damageScale, this.uiDamage, true, log);

				if (this.damageFX)
				{
					targetCharacter.actor.actorRes.PlayFX(this.damageFX, rot, false, 1.0f);
				}
			}
			else
			{
				this.mTargets.Clear();
				this.owner.actor.scene.GetSceneObjectsInRadius<CharacterActor>(this.mTargets, this.owner.position, this.targetRange);
				for (int i = 0; i < this.mTargets.Count; ++i)
				{
					var actor = this.mTargets[i];
					Vector3 dir = (actor.position - owner.position).normalized;
					var rot = Quaternion.LookRotation(dir, Vector3.up);
					float damageScale = factor.DamageScale + additionalDamageScale;

					NetworkSystemLog log = null;

					OnCastToTarget(actor.character);

					if (AppManager.debugMode && owner.isSelfPlayer)
					{
						log = owner.AddSystemLog(NetworkSystemLogLevel.Debug, "Combat", templateName, "Target", actor.character.characterName, "DamageScale", damageScale.ToString());
					}

					ActionAttack.ApplyDamage(this.owner.actor, actor, this.castingTime, damageScale, this.uiDamage, true, log);

					if (this.damageFX)
					{
						actor.actorRes.PlayFX(this.damageFX, rot, false, 1.0f);
					}
				}
			}
		}
	}
}
