/*
 * Two buff pieces live here. BuffFactor is a buff that, once added to a Character, feeds its
 * factors into one of the character's buff-skill containers, picked by valueOp. It also listens to
 * the character's damage events so it can end itself, and it can open a dialog when its signal is
 * clicked. ScheduleBuff picks the self player and, optionally, other spawned players as targets
 * for a scheduled buff. While the schedule runs, it also applies a copy of the buff to players who
 * spawn later or when the self controller changes.
 */
using NorneFen;
using NorneFen.UI;
using NorneFen.GDK;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace TORRILIO
{
    public class BuffFactor : BuffValueContainer
    {
        public FactorContainerAll factors = new FactorContainerAll();

        /// <summary>
        /// When true, any damage event on the owning character removes this buff.
        /// </summary>
        public bool endOnDamaged = false;
        /// <summary>
        /// When true, only damage whose isSkill flag is set removes this buff.
        /// </summary>
        public bool endOnSkillDamaged = false;
        public bool isSkillBuff = false;

        /// <summary>
        /// Chooses the character container that OnAdded and OnRemoved use: Add goes to
        /// buffSkillContainer_Add and AddMultiplied to buffSkillContainer_AddMul. With any other
        /// value the factors are applied to neither, though the damage listener is still attached.
        /// </summary>
        public ValueOperator valueOp = ValueOperator.Add;

        /// <summary>
        /// Dialog opened by OnClickSignal; the title and text below replace the dialog's own only
        /// when non-empty.
        /// </summary>
        [DialogType]
        public string signalClickDialog;
        [Localization]
        public string signalDialogTitle;
        [Localization]
        public string signalDialogText;

        /// <summary>
        /// Points the base container logic at factors, so the base class reads and clones the
        /// factor values held here.
        /// </summary>
        public override IValueContainerBase valueContainer
        {
            get
            {
                return this.factors;
            }
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
        }

        public override void OnAdded(Buffs buffs)
        {
            base.OnAdded(buffs);

            // Only Character owners are handled; for any other container, only the base
            // bookkeeping runs.
            Character character = buffs.container as Character;
            if (character)
            {
                this.transform.SetParent(character.transform);

                if (valueOp == ValueOperator.Add)
                {
                    this.factors.AffectsTo(character.buffSkillContainer_Add);
                }
                else if (valueOp == ValueOperator.AddMultiplied)
                {
                    this.factors.AffectsTo(character.buffSkillContainer_AddMul);
                }

                // Subscribing here and unsubscribing in OnRemoved keeps the pair balanced, so a
                // removed buff no longer reacts to damage.
                character.onDamaged.Add(OnDamaged);
            }
        }

        public override void OnRemoved(Buffs buffs)
        {
            base.OnRemoved(buffs);

            Character character = buffs.container as Character;
            if (character)
            {
                // Must pick the same container as OnAdded, so valueOp should not change while the
                // buff is attached, or the factors would stay on the other container.
                if (valueOp == ValueOperator.Add)
                {
                    this.factors.UnAffectsTo(character.buffSkillContainer_Add);
                }
                else if (valueOp == ValueOperator.AddMultiplied)
                {
                    this.factors.UnAffectsTo(character.buffSkillContainer_AddMul);
                }

                character.onDamaged.Remove(OnDamaged);
            }
        }

        protected virtual void OnDamaged(Character character, Damage damage)
        {
            if (!character)
                return;

            // Skill damage ends the buff only with endOnSkillDamaged; endOnDamaged ends it on any
            // damage, skill or not.
            if ((endOnSkillDamaged && damage.isSkill) || endOnDamaged)
            {
                character.buffs.RemoveBuff(this);
            }
        }

        public override BuffValueContainer Clone(IValueContainerBase sourceFactor, string timerName, string exclusiveTag, float duration)
        {
            BuffFactor cloned = base.Clone(sourceFactor, timerName, exclusiveTag, duration) as BuffFactor;

            // The clone's factor container takes its operator from the source factor rather than
            // from this buff.
            cloned.factors.valueOp = sourceFactor.valueOp;

            return cloned;
        }

        public override void OnClickSignal()
        {
            base.OnClickSignal();

            if (!string.IsNullOrEmpty(this.signalClickDialog) && DialogManager.instance)
            {
                DialogBase dlgBase = DialogManager.instance.OpenDialog<DialogBase>(this.signalClickDialog, null);
                DlgCommon dlg = dlgBase as DlgCommon;
                // Dialogs that are not DlgCommon still open, but the title and text are not
                // overridden.
                if (dlg)
                {
                    if (!string.IsNullOrEmpty(this.signalDialogTitle))
                    {
                        dlg.title = this.signalDialogTitle;
                    }

                    if (!string.IsNullOrEmpty(this.signalDialogText))
                    {
                        dlg.text = this.signalDialogText;
                    }
                }
            }
        }
    }

	public class ScheduleBuff : NorneFen.GDK.ScheduleBuff
	{
		/// <summary>
		/// Whether the locally controlled character's buffs are targets, both when the schedule
		/// begins and when the self controller changes.
		/// </summary>
		public bool includeSelfPlayer = true;
		/// <summary>
		/// Whether players listed by the scene's spawn manager are targets, and whether later
		/// spawns are watched during the schedule.
		/// </summary>
		public bool otherPlayers = true;

		protected override void Awake()
		{
			base.Awake();

			// Subscribed for the whole life of the object; OnChangeSelcController itself ignores
			// calls made outside a running schedule.
			D.onChangeSelfController.Add(OnChangeSelcController);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			D.onChangeSelfController.Remove(OnChangeSelcController);
		}

		protected override void FindBuffsToApply(List<Buffs> buffsList)
		{
			if (includeSelfPlayer && D.selfCharacter)
			{
				buffsList.Add(D.selfCharacter.buffs);
			}

			if (otherPlayers && D.selfScene && D.selfScene.spawnManager)
			{
				// Null entries are skipped, so only live controllers add their character's buffs.
				foreach (PlayerController other in D.selfScene.spawnManager.otherPlayers)
				{
					if (other)
					{
						buffsList.Add(other.character.buffs);
					}
				}
			}
		}

		protected override void OnBeginSchedule()
		{
			base.OnBeginSchedule();

			if (otherPlayers)
			{
				// The spawn listener exists only while a schedule runs, so players spawning
				// outside it get nothing from here.
				SceneSpawnManager.onPlayerSpawned.Add(OnSpawnedPlayer);
			}
		}

		protected override void OnEndSchedule()
		{
			base.OnEndSchedule();

			SceneSpawnManager.onPlayerSpawned.Remove(OnSpawnedPlayer);
		}

		protected virtual void OnChangeSelcController()
		{
			if (!this.isInSchedule)
				return;

			if (!includeSelfPlayer || !D.selfCharacter)
				return;

			// A non-positive remaining duration means the schedule has no time left to grant, so
			// it logs an error and applies nothing.
			float duration = this.duration;
			if (duration <= 0f)
			{
				LogMon.LogError("ScheduleBuff.OnChangeSelcController() error : Schedule (" + this.scheduleId + " / " + this.scheduleName + "), duration (" + duration + ") is invalid !!!");
				return;
			}

			// Applies a copy that lasts only for the schedule's remaining duration, so it ends
			// together with the schedule.
			buff.AffectsCloneTo(D.selfCharacter.buffs, duration);
		}

		protected virtual void OnSpawnedPlayer(Scene scene, PlayerController player)
		{
			if (!this.isInSchedule)
				return;

			float duration = this.duration;
			if (duration <= 0f)
			{
				LogMon.LogError("ScheduleBuff.OnSpawnedPlayer() error : Schedule (" + this.scheduleId + " / " + this.scheduleName + "), duration (" + duration + ") is invalid !!!");
				return;
			}

			// Unlike the self-controller path, this does not recheck otherPlayers; the check is
			// made once, when the listener is added in OnBeginSchedule.
			buff.AffectsCloneTo(player.character.buffs, duration);
		}
	}
}
