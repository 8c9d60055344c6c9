/*
 * Tracks whether a character actor is on screen and which controllers are aiming at it, and turns
 * damage and status requests into actions. LateUpdate checks renderer visibility every half second
 * and keeps the shared visibleCharacters list in step, and OnDisable takes the actor out of that
 * list. AddTargeter and RemoveTargeter keep each controller's targetActor in line with this
 * actor's targeter list. Death, paralysis and stun replace the running actions with a new one, and
 * each action's start and end is passed on to the equipped items' actors.
 */
#region using

using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

#endregion using

namespace TORRILIO
{
	public class CharacterActor : Actor
	{
		public CharacterActor()
		{
		}

		/// <summary>
		/// Mirrors whether this actor is in visibleCharacters, so LateUpdate and OnDisable add or
		/// remove it only when the state changes.
		/// </summary>
		private bool mIsVisible;

		/// <summary>
		/// Countdown in unscaled seconds to the next visibility check; it starts at 0, so the first
		/// LateUpdate with a nonzero frame time checks at once.
		/// </summary>
		private float mCheckVisible;

		private List<CharController> mTargeters = new List<CharController>();

		/// <summary>
		/// Shared by all instances: holds each actor whose last check found a visible renderer.
		/// </summary>
		public static List<CharacterActor> visibleCharacters = new List<CharacterActor>();

		public List<CharController> targeters { get { return mTargeters; } }

		public bool isPlayersTarget
		{
			get
			{
				for (int i = 0; i < mTargeters.Count; i++)
				{
					CharController controller = mTargeters[i];
					if (controller is PlayerController)
					{
						return true;
					}
				}

				return false;
			}
		}

		protected virtual void OnDisable()
		{
			if (mIsVisible)
			{
				mIsVisible = false;
				visibleCharacters.Remove(this);
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();

			// Unscaled time keeps the 0.5 s rhythm even when the game's time scale is slowed or
			// stopped.
			mCheckVisible -= Time.unscaledDeltaTime;
			if (actorRes && (mCheckVisible < 0f))
			{
				mCheckVisible = 0.5f;

				bool isVisible = false;
				// Only the first renderer of the actor's resource is tested; if it is missing or
				// off screen, the first renderer of each equipped item's actor is tried instead.
				if ((actorRes.resourceRenderers.Count > 0) && actorRes.resourceRenderers[0] && actorRes.resourceRenderers[0].isVisible)
				{
					isVisible = true;
				}
				else if (character && character.itemEquipments)
				{
					for (int i = 0, slotCount = character.itemEquipments.slotCount; i < slotCount; i++)
					{
						Item item = character.itemEquipments.GetItem(i) as Item;
						if (!item || !item.actor.actorRes) continue;
						if ((item.actor.actorRes.resourceRenderers.Count > 0) && item.actor.actorRes.resourceRenderers[0] && item.actor.actorRes.resourceRenderers[0].isVisible)
						{
							isVisible = true;
							break;
						}
					}
				}

				// The list is touched only when the state flips, so a check that finds the same
				// state leaves it alone.
				if (mIsVisible != isVisible)
				{
					mIsVisible = isVisible;
					if (!mIsVisible)
					{
						// Remove returning false means the list did not hold this actor even
						// though mIsVisible said it did.
						if (!visibleCharacters.Remove(this))
						{
							LogMon.LogError("CharacterActor.LateUpdate() error : character must be added !!!", this);
						}
					}
					else
					{
						// The duplicate check runs only in debug mode; the add happens either way.
						if (AppManager.debugMode && visibleCharacters.Contains(this))
						{
							LogMon.LogError("CharacterActor.LateUpdate() error : character must not be added !!!", this);
						}
						visibleCharacters.Add(this);
					}
				}
			}
		}

		public override void OnCriticalDamaged(Actor source, float damage)
		{
			base.OnCriticalDamaged(source, damage);

			if (actorRes && actorRes.damagedTweener)
			{
				actorRes.damagedTweener.Play();
			}
		}

		public override void OnNormalDamaged(Actor source, float damage)
		{
			base.OnNormalDamaged(source, damage);

			if (actorRes && actorRes.damagedTweener)
			{
				actorRes.damagedTweener.Play();
			}
		}

		/// <summary>
		/// A targeter that is already present is ignored; otherwise the targeter's targetActor is
		/// also pointed here.
		/// </summary>
		public void AddTargeter(CharController targeter)
		{
			if (mTargeters.Contains(targeter)) return;

			mTargeters.Add(targeter);
			targeter.targetActor = this;
		}

		/// <summary>
		/// Clears the targeter's targetActor only if it still points here, so a targeter that has
		/// moved on to another actor keeps its new target.
		/// </summary>
		public void RemoveTargeter(CharController targeter)
		{
			if (!mTargeters.Remove(targeter)) return;

			if (targeter.targetActor == this)
			{
				targeter.targetActor = null;
			}
		}

		public bool IsTargeter(CharController targeter)
		{
			return mTargeters.Contains(targeter);
		}

		/// <summary>
		/// Like isPlayersTarget, but the given targeter is ignored, e.g. to tell whether a player
		/// other than the caller is already aiming at this actor.
		/// </summary>
		public bool IsOtherPlayersTarget(CharController targeter)
		{
			for (int i = 0; i < mTargeters.Count; i++)
			{
				if ((mTargeters[i] is PlayerController) && (mTargeters[i] != targeter))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Does nothing outside a scene, in a town scene or for an untargettable actor; dead=false
		/// restores Idle but leaves character.status unchanged.
		/// </summary>
		public void SetDead(bool dead = true)
		{
			if (!scene || scene.sceneOptions.isTown) return;

			if (unTargettable) return;

			if (dead)
			{
				ClearAndExecute(ActionType.Dead, null, null, true, true);
				character.status = CharacterStatus.Dead;
			}
			else
			{
				ClearAndExecute(ActionType.Idle, null, null, true, true);
			}
		}

		/// <summary>
		/// Refuses and logs for a dead character; otherwise clears the running actions and starts
		/// Paralyzed for the duration, or Idle when paralized is false.
		/// </summary>
		public void SetParalyzed(bool paralized, float duration)
		{
			if (character.status == CharacterStatus.Dead)
			{
				LogMon.LogError("CharacterActor.SetParalyze() error : character(" + character.characterName + ") is dead !!!", null);
				return;
			}

			ClearActions(false, false);
			if (paralized)
			{
				ActionInstanceBase actionInstance = Execute(ActionType.Paralyzed, null, duration);
				actionInstance.stoppable = false;
				actionInstance.cancellable = false;
			}
			else
			{
				Execute(ActionType.Idle, null, null);
			}
		}

		public void SetStun(bool stun, float duration)
		{
			// DebuffDefense acts as a percentage: 30 turns a 2 s stun into 2 × 0.7 = 1.4 s, and
			// 100 turns it into 0.
			if (character.factorContainer.DebuffDefense > 0f)
			{
				duration *= (1f - (character.factorContainer.DebuffDefense * 0.01f));
			}

			if (character.status == CharacterStatus.Dead)
			{
				LogMon.LogError("CharacterActor.SetStun() error : character(" + character.characterName + ") is dead !!!", null);
				return;
			}

			if (stun)
			{
				// The instance is prepared first so that stoppable and cancellable are already off
				// when ClearAndExecute starts it.
				ActionInstanceBase actionInstance = Prepare(ActionType.Stun, null, duration);
				actionInstance.stoppable = false;
				actionInstance.cancellable = false;

				ClearAndExecute(actionInstance, true, false);
			}
			else
			{
				ClearAndExecute(ActionType.Idle, null, null, true, false);
			}
		}

		protected override void OnExecuteAction(ActionInstanceBase actionInstance)
		{
			base.OnExecuteAction(actionInstance);

			// Each equipped item's actor receives the same action instance the character has just
			// started.
			if (character.itemEquipments != null)
			{
				for (int i = 0; i < character.itemEquipments.enumValues.Length; i++)
				{
					Item item = character.itemEquipments.GetObject(i) as Item;
					if (!item) continue;
					item.actor.ExecuteCharacterAction(actionInstance);
				}
			}
		}

		protected override void OnEndAction(ActionInstanceBase actionInstance)
		{
			// Counterpart of OnExecuteAction: the same items are told when the action ends.
			base.OnEndAction(actionInstance);

			if (character.itemEquipments != null)
			{
				for (int i = 0; i < character.itemEquipments.enumValues.Length; i++)
				{
					Item item = character.itemEquipments.GetObject(i) as Item;
					if (!item) continue;
					item.actor.EndCharacterAction(actionInstance);
				}
			}
		}

		public override void OnCriticalDamage(Actor target, float damage)
		{
			base.OnCriticalDamage(target, damage);
		}
	}
}
