/*
 * Extends the base game skill with rules for MP cost, cooldown, targeting, auto-casting and level
 * upgrades. The isUsable property gathers the checks the owner must pass. Update polls every frame
 * and casts through the owner's controller when the skill is auto, off cooldown and usable.
 * ProcessUseSkill is the shared wrapper: it validates, plays use FX and sound, steps through the
 * subclass's _ProcessUseSkill coroutine, then reports the outcome through ResultSkill, which also
 * notifies any attached item skill. Level changes swap the per-level factor containers and push
 * refreshed display values to observers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.FX;
using NorneFen.Network;

namespace TORRILIO
{
	public abstract class Skill : NorneFen.GDK.Skill
	{
		/// <summary>
		/// When false, ProcessUseSkill itself sets isUsing to true while the subclass coroutine
		/// runs and clears it afterwards. When true, isUsing is cleared only on an early failure.
		/// </summary>
		public bool 		isAction = true;
		public bool 		isDungeonSkill;
		public bool 		isAutoCastable;
		public bool 		isPassive;
		[SerializeField]
		bool				_isAuto;
		[SerializeField]
		bool				_isAutoForOtherPlayers;
		public bool 		onlyForAutoPlaying;
		public TargetType 	targetTypes = new TargetType();
		public bool 		selfTarget;
		public bool 		checkAttackable;
		public bool 		checkTargetRange;
		[SerializeField]
		float				_targetRange;
		public AudioClip 	audioUse;
		public FXSet 		fxUse;
		public FXSet 		fxTarget;
		public string		animName;
		public bool			waitForAnimationEnd;
		public bool			hasAnimEvent = true;

		[SerializeField]
		float				_MP;
		[SerializeField]
		float				_coolTime;
		[SerializeField]
		float				_coolTimeLevelDelta;

		[AdvancedList("", true)]
		public List<Currency>	upgradePrices = new List<Currency>();

		SkillIsUsableResult		mUsableResult = new SkillIsUsableResult();

		/// <summary>
		/// Not serialized. SkillAttack reads this as the hit target, while isUsable and Update use
		/// the controller's targetActor instead.
		/// </summary>
		[NonSerialized]
		public Actor		target;
		/// <summary>
		/// SkillAttack overwrites this with fixedDamageTime when that is positive, and passes it on
		/// to ActionAttack.ApplyDamage.
		/// </summary>
		[NonSerialized]
		public float		castingTime;

		public abstract SkillValueContainer skillFactorContainer 
		{ 
			get; 
		}

		public abstract SkillValueContainer GetSkillFactor(int level);

		[DataObservable]
		public string displayName
		{
			get { 
				// Level 0 shows the bare localized name. A template localized as "Fireball" at
				// level 2 gives "Fireball +2". Without a LocalizationManager instance, the raw
				// templateName is used.
				if (level == 0)
				{
					return LocalizationManager.instance ? LocalizationManager.instance.Get(templateName) : templateName;
				}
				else
				{
					return string.Format("{0} +{1}", LocalizationManager.instance ? LocalizationManager.instance.Get(templateName) : templateName, level);
				}
			}
		}

		public ItemSkill				itemSkill{get;set;}

		public virtual bool isAuto 
		{ 
			get 
			{ 
				// A skill that is not auto-castable is never auto, even if the owner has the
				// AutoSkill factor.
				if (!isAutoCastable)
				{
					return false;
				}

				// An AutoSkill factor of at least 1 forces auto-casting for any owner. Otherwise
				// the self character uses _isAuto and other characters use _isAutoForOtherPlayers.
				if (owner && owner.factorContainer.AutoSkill >= 1.0f)
				{
					return true;
				}

				return owner == D.selfCharacter ? _isAuto : _isAutoForOtherPlayers; 
			} 
		}

		public virtual bool isAttackSkill
		{
			get
			{
				return false;
			}
		}

		public virtual float targetRange 
		{ 
			get 
			{
				return _targetRange;
			}
		}

		public virtual float MP 
		{ 
			get 
			{ 
				// For example, with _MP 20 and an MPDiscount of 0.25, MPScale is 0.75 and the cost
				// is 15.
				return _MP * MPScale;
			} 
		}

		public virtual float MPScale
		{
			get
			{
				return owner ? 1.0f - owner.factorContainer.MPDiscount : 1.0f;
			}
		}

		[DataObservable]
		public string displayLevel
		{
			get { return level == 0 ? string.Empty : string.Format("+{0}", level); }
		}

		[DataObservable]
		public Currency upgradePrice
		{
			get { return GetUpgradePrice(level); }
		}

		public new Character			owner
		{ 
			get { return base.owner as Character; }
			set { base.owner = value; }
		}

		public override bool		isUsable 
		{ 
			get 
			{
				// The checks run in order and the first one that fails returns false. Having no
				// scene, being in a town scene, or not playing the game all block use.
				if (!base.isUsable)
				{
					return false;
				}

				if (!owner.isLoaded)
				{
					return false;
				}

				if (!owner.actor.scene || owner.actor.scene.sceneOptions.isTown || !owner.controller.isPlayingGame)
				{
					return false;
				}

				if (owner.pointContainer.MP < MP)
				{
					return false;
				}
				
				// Self-targeted skills skip every target check.
				if (!selfTarget)
				{
					if (!IsTargettable(owner.controller.targetActor))
					{
						return false;
					}

					if (checkAttackable)
					{
						// With checkAttackable, both range flags are handed to IsAttackable.
						// Without it, only the range check is applied, and only when
						// checkTargetRange is set.
						if (!owner.IsAttackable(owner.controller.targetActor, true, checkTargetRange, checkTargetRange))
						{
							return false;
						}
					}
					else
					{
						if (checkTargetRange && !owner.IsInAttackableRange(owner.controller.targetActor))
						{
							return false;
						}
					}
				}

				return true;
			} 
		}

		public override float coolTime
		{
			get
			{
				// CoolTime is a flat reduction and CoolTimeDiscount is a fraction. With _coolTime
				// 10, delta -0.5 at level 4, the base is 8. A CoolTime of 3 brings it to 5, and a
				// discount of 0.2 gives 4.
				float reduced = owner ? -owner.factorContainer.CoolTime : 0.0f;
				float multiflier = 1.0f - (owner ? owner.factorContainer.CoolTimeDiscount : 0.0f);
				// The clamp at zero is applied before the multiplier.
				return (Mathf.Max(0.0f, _coolTime + _coolTimeLevelDelta * level + reduced)) * multiflier;
			}
		}

		[DataObservable]
		public bool 				isLevelMax
		{ 
			get { return level >= maxLevel; }
		}

		public class Result
		{
			public string	error;
		}

		protected abstract IEnumerator _ProcessUseSkill(Result result, bool playCoolTime);

		protected virtual IEnumerator _ProcessStopSkill(Result result, bool playCoolTime)
		{
			yield break;
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}
		
		protected override void Update()
		{
			base.Update();

			// Each guard skips this frame. The cast only goes through once every guard passes, and
			// it aims at the controller's current target.
			if(!this.isAuto)
			{
				return;
			}

			if(this.isUsing)
			{
				return;
			}

			if(!this.owner)
			{
				return;
			}

			if(!this.passedCoolTime)
			{
				return;
			}

			// This only blocks when a player controller exists and is not auto-playing. Owners
			// without a player controller pass.
			if (this.onlyForAutoPlaying && this.owner.playerController && !this.owner.playerController.isPlayingAuto)
			{
				return;
			}

			if(!this.IsUsable(this.owner.controller.targetActor))
			{
				return;
			}
			
			this.owner.controller.CastSkill(this.owner.controller.targetActor, this, true, false);
		}

		public virtual bool IsUsable(Actor targetActor)
		{
			// In the base class, targetActor is not used. Overrides add target-dependent checks on
			// top of isUsable and the cooldown.
			if (!this.isUsable)
			{
				return false;
			}

			if(!this.passedCoolTime)
			{
				return false;
			}

			return true;
		}

		public bool IsTargettable(Actor targetActor)
		{
			// Rejects a missing target, then any monster, player or scene boss that targetTypes
			// does not allow.
			if (!targetActor)
			{
				return false;
			}

			if (!this.targetTypes.monster && targetActor.actorType == ActorType.Monster)
			{
				return false;
			}

			if (!this.targetTypes.player && targetActor.actorType == ActorType.Player)
			{
				return false;
			}

			if (!this.targetTypes.sceneBoss && targetActor.character && targetActor.character.monsterController && targetActor.character.monsterController.isBoss)
			{
				return false;
			}

			return true;
		}

		public virtual IEnumerator ProcessIsUsable(Actor targetActor, SkillIsUsableResult usableResult)
		{
			// Coroutine form of the usable check. Overrides can yield on asynchronous checks
			// before writing into the caller's result object.
			usableResult.isUsable = this.IsUsable(targetActor) && this.passedCoolTime;
			yield break;
		}

		public IEnumerator ProcessUseSkill(Result result, bool playCoolTime)
		{
			if (this.owner && this.owner.actor && this.owner.actor.debug)
			{
				LogMon.Log(string.Format("Skill.ProcessUseSkill() : Skill({0}), Owner({1})", this.debugInfo, this.owner.debugInfo));
			}

			// With no caller-supplied result, a local one still gives the subclass somewhere to
			// write its error.
			if (result == null)
			{
				result = new Result();
				result.error = null;
			}

			if (!this.isUsable)
			{
				this.isUsing = false;
				result.error = "Unusable";
				yield break;
			}

			// The cooldown is only enforced when playCoolTime is true.
			if (playCoolTime && !this.passedCoolTime)
			{
				this.isUsing = false;
				result.error = "Cooltime";
				yield break;
			}

			if (!this.isAction)
			{
				this.isUsing = true;
			}

			if (this.fxUse && this.owner && this.owner.actor.actorRes)
			{
				this.owner.actor.actorRes.PlayFX(this.fxUse, Quaternion.identity);
			}

			if (this.audioUse)
			{
				SoundManager.instance.PlaySound(this.audioUse, "Damage", 1.0f, 0.5f, false, 0.0f, 0, this.owner.transform, SoundManager.SoundAttachType.TargetAttach);
			}

			// Steps the subclass enumerator by hand and re-yields each value. Its waits run inside
			// this coroutine, and ResultSkill only runs after it finishes.
			for (var e = this._ProcessUseSkill(result, playCoolTime); e.MoveNext(); )
			{
				yield return e.Current;
			}

			if (!this.isAction)
			{
				this.isUsing = false;
			}

			// On success, result.error is still null here.
			this.ResultSkill(playCoolTime, result.error);
		}

		protected virtual void OnCastToTarget(Character target)
		{
			if (this.fxTarget && target.actor && target.actor.actorRes)
			{
				target.actor.actorRes.PlayFX(this.fxTarget, Quaternion.identity);
			}
		}

		protected override void ResultSkill(bool playCoolTime, string error = "")
		{
			base.ResultSkill(playCoolTime, error);

			if (this.itemSkill)
			{
				this.itemSkill.OnCastSkill(error);
			}
		}

		public IEnumerator ProcessStopSkill(Result result, bool playCoolTime)
		{
			// Clears isUsing after the subclass stop step, regardless of isAction, then reports
			// result.error.
			yield return this._ProcessStopSkill(result, playCoolTime);

			this.isUsing = false;
			this.ResultSkill(playCoolTime, result.error);
		}

		public override void UseSkill(bool playCoolTime)
		{
			// Started with no result object, so the outcome only reaches ResultSkill.
			this.StartCoroutine(ProcessUseSkill(null, playCoolTime));
		}

		protected override void OnChangeLevel(int oldLevel)
		{
			base.OnChangeLevel(oldLevel);

			this.UpdateData("displayName", displayName);

			// The old level's factor is removed before the new level's factor is added, so level
			// bonuses do not stack. UpdateValues then recomputes the container.
			if (skillFactorContainer != null)
			{
				SkillValueContainer oldFactor = GetSkillFactor(oldLevel);
				if (oldFactor != null)
				{
					oldFactor.UnAffectsTo(skillFactorContainer);
				}

				SkillValueContainer newFactor = GetSkillFactor(level);
				if (newFactor != null)
				{
					newFactor.AffectsTo(skillFactorContainer);
				}

				skillFactorContainer.UpdateValues();
			}

			this.UpdateData("displayLevel", displayLevel);
			this.UpdateData("upgradePrice", upgradePrice);
			this.UpdateData("isLevelMax", isLevelMax);
		}

		public Currency				GetUpgradePrice(int level)
		{
			// Negative levels or an empty price list give null. Higher levels clamp to the last
			// price: with 3 prices, level 5 reads index 2.
			if (level < 0 || upgradePrices.Count == 0)
			{
				return null;
			}

			level = Mathf.Min(level, upgradePrices.Count - 1);
			return upgradePrices[level];
		}

		public bool					UpgradeLevel()
		{
			if (isLevelMax)
			{
				return false;
			}

			// The price is taken at the current level, so going from level 0 to 1 costs
			// upgradePrices[0].
			var price = upgradePrice;
			if (!price.hasEnough)
			{
				return false;
			}

			// If the currency deduction fails, the level stays unchanged.
			if (!price.Decrease(1, "Skill.Upgrade", string.Empty, "Skill", debugInfo))
			{
				return false;
			}
			
			++level;
			return true;
		}
	}
}
