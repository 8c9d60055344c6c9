/*
 * Holds a portal's entry conditions (a minimum level, an optional running timer and a list of item
 * references tied to a scene) and checks them for a character. Each observable property checks
 * `D.selfCharacter`, and the matching method takes an explicit character. `isUnlocked` combines
 * level, timer and the item refs' unlock checks, while `IsSatisfied` combines level, item and
 * timer satisfaction. `Consume` then spends the items and completes the required timer, and does
 * nothing in a town scene. It does not recheck any condition before spending.
 */
using System.Collections.Generic;

using NorneFen;

namespace TORRILIO
{
	[System.Serializable]
	public class PortalRequirements : IDataContainer
	{
		/// <summary>
		/// Scene passed to every item ref for its satisfied, unlocked and count checks. While it is
		/// unset, `GetRequiredItemRef` and `GetUnsatisfiedItemRef` return the empty referer.
		/// </summary>
		public Scene scene;

		/// <summary>
		/// Every ref must pass for `IsSatisfiedItem` and `IsUnlockedItem` to pass. An empty list
		/// passes both.
		/// </summary>
		[AdvancedList("", true)]
		public List<PortalItemReferer> requiredItemRefs = new List<PortalItemReferer>();
		/// <summary>
		/// Always the first ref in the list, even when a later ref is the one the character lacks.
		/// `GetUnsatisfiedItemRef` finds that one.
		/// </summary>
		public PortalItemReferer requiredItemRef
		{
			get
			{
				return this.GetRequiredItemRef(D.selfCharacter);
			}
		}
		[DataObservable]
		public Item requiredItem
		{
			get
			{
				return this.requiredItemRef.item as Item;
			}
		}
		[DataObservable]
		public int requiredItemCount
		{
			get { return this.GetRequiredItemCount(D.selfCharacter); }
		}
		[DataObservable]
		public string displayItemCount
		{
			// Gives an empty string when there is no item. It gives the plain count when there is
			// no self character or the ref is satisfied. Otherwise it gives the localized
			// not-enough format around the count, or an empty string if no `LocalizationManager`
			// exists.
			get
			{
				PortalItemReferer itemRef = this.requiredItemRef;
				if (!itemRef.item) return string.Empty;
				if (!D.selfCharacter || itemRef.IsSatisfiedItem(D.selfCharacter, this.scene)) return requiredItemCount.ToString();
				if (LocalizationManager.instance) return LocalizationManager.instance.Format("Format/Currency/NotEnough", requiredItemCount);
				return string.Empty;
			}
		}
		[DataObservable]
		public bool lockedItem
		{
			// True as soon as one ref with `consumeItem` off is unsatisfied. Refs that are spent
			// on entry never lock here.
			get
			{
				for (int a = 0; a < this.requiredItemRefs.Count; a++)
				{
					if (!this.requiredItemRefs[a].consumeItem && !this.requiredItemRefs[a].IsSatisfiedItem(D.selfCharacter, this.scene))
						return true;
				}
				return false;
			}
		}
		[DataObservable]
		public bool isUnlocked
		{
			// Uses the item unlock check rather than the item satisfaction check, so it can differ
			// from `isSatisfied` even with the same level and timer.
			get { return this.isSatisfiedLevel && this.isSatisfiedTimer && this.isUnlockedItem; }
		}
		[DataObservable]
		public bool isSatisfiedTimer
		{
			get { return IsSatisfiedTimer(D.selfCharacter); }
		}
		[DataObservable]
		public bool isSatisfiedLevel
		{
			get { return IsSatisfiedLevel(D.selfCharacter); }
		}
		[DataObservable]
		public bool isSatisfiedItem
		{
			get { return IsSatisfiedItem(D.selfCharacter); }
		}
		[DataObservable]
		public bool isUnlockedItem
		{
			get { return IsUnlockedItem(D.selfCharacter); }
		}
		[DataObservable]
		public bool isSatisfied
		{
			get { return IsSatisfied(D.selfCharacter); }
		}

		[DataObservable]
		public bool needPrevSceneBossPointFull
		;

		[DataObservable]
		public bool needPrevSceneClear
		;

		/// <summary>
		/// Compared with `&gt;=` against the character's level, so a level equal to `minLevel`
		/// passes.
		/// </summary>
		[DataObservable]
		public int minLevel
		;

		public override string ToString()
		{
			return
				"isUnlocked : " + this.isUnlocked.ToString() +
				", isSatisfied : " + this.isSatisfied.ToString() +
				", isSatisfiedTimer : " + this.isSatisfiedTimer.ToString() +
				", isSatisfiedLevel : " + this.isSatisfiedLevel.ToString() +
				", isSatisfiedItem : " + this.isSatisfiedItem.ToString() +
				", isUnlockedItem : " + this.isUnlockedItem.ToString();
		}

		#region check
		public bool IsSatisfiedLevel(Character character)
		{
			// A missing character or level container always fails.
			if (!character || !character.levelContainer) return false;
			return character.levelContainer.Level >= this.minLevel;
		}
		public bool IsSatisfiedTimer(Character character)
		{
			// An empty timer name means there is no timer requirement, and it passes even for a
			// null character.
			if (string.IsNullOrEmpty(this.requiredTimer)) return true;

			if (!character || character.timers == null) return false;
			NorneFen.Timer timer = character.timers.GetTimer(this.requiredTimer);
			// The named timer must exist and be currently playing.
			return timer != null && timer.isPlaying;
		}
		public bool IsSatisfiedItem(Character character)
		{
			for (int a = 0; a < this.requiredItemRefs.Count; a++)
			{
				if (!this.requiredItemRefs[a].IsSatisfiedItem(character, this.scene))
					return false;
			}
			return true;
		}
		public bool IsUnlockedItem(Character character)
		{
			for (int a = 0; a < this.requiredItemRefs.Count; a++)
			{
				if (!this.requiredItemRefs[a].IsUnlockedItem(character, this.scene))
					return false;
			}
			return true;
		}
		public bool IsSatisfiedPrevSceneBossPointFull(Character character)
		{
			// Passes when the flag is off or there is no previous difficult scene. Otherwise the
			// character must exist and the previous scene's boss points must be full.
			if (!this.needPrevSceneBossPointFull) return true;

			if (!this.scene.prevDifficultScene) return true;

			return character && this.scene.prevDifficultScene.IsBossPointFull(character);
		}
		public bool IsSatisfiedPrevSceneClear(Character character)
		{
			if (!this.needPrevSceneClear) return true;

			// A satisfied ref flagged `ignoreClearPrevScene` bypasses the clear check on the
			// previous scene.
			for (int a = 0; a < this.requiredItemRefs.Count; a++)
			{
				if (this.requiredItemRefs[a].ignoreClearPrevScene && this.requiredItemRefs[a].IsSatisfiedItem(character, this.scene))
					return true;
			}
			return character.sceneData.IsCleared(this.scene.prevDifficultScene);
		}
		public bool IsSatisfied(Character character)
		{
			return IsSatisfiedLevel(character) && IsSatisfiedItem(character) && IsSatisfiedTimer(character);
		}
		#endregion check

		#region get
		public PortalItemReferer GetRequiredItemRef(Character character)
		{
			// Returns the empty referer when the character, the scene or the list is missing;
			// otherwise it returns the first ref.
			if (!character || !this.scene) return PortalItemReferer.emptyReferer;
			if (this.requiredItemRefs.Count == 0) return PortalItemReferer.emptyReferer;

			return this.requiredItemRefs[0];
		}
		public PortalItemReferer GetUnsatisfiedItemRef(Character character)
		{
			if (!character || !this.scene) return PortalItemReferer.emptyReferer;
			if (this.requiredItemRefs.Count == 0) return PortalItemReferer.emptyReferer;

			// Returns the first ref the character fails. If every ref passes, it falls back to the
			// first ref so callers still get a count.
			for (int a = 0; a < this.requiredItemRefs.Count; a++)
			{
				PortalItemReferer itemRef = this.requiredItemRefs[a];
				if (!itemRef.IsSatisfiedItem(character, this.scene))
					return itemRef;
			}
			return this.requiredItemRefs[0];
		}

		public int GetRequiredItemCount(Character character)
		{
			return this.GetRequiredItemRef(character).GetRequiredItemCount(character, this.scene);
		}
		/// <summary>
		/// The count comes from whichever ref `GetUnsatisfiedItemRef` picked, resolved for this
		/// character and scene.
		/// </summary>
		public int GetUnsatisfiedItemCount(Character character)
		{
			return this.GetUnsatisfiedItemRef(character).GetRequiredItemCount(character, this.scene);
		}

		#endregion get

		/// <summary>
		/// Name looked up in `character.timers`. `consumeTimer` decides whether `Consume` completes
		/// that timer.
		/// </summary>
		public string requiredTimer;
		public bool consumeTimer;

		public static bool isAutoPlay;
		#region consume
		public void Consume(Character character)
		{
			// Entering from a town scene spends nothing, neither items nor the timer.
			if (this.scene && this.scene.sceneOptions.isTown) return;


			for (int a = 0; a < this.requiredItemRefs.Count; a++)
			{
				PortalItemReferer itemRef = this.requiredItemRefs[a];
				Item itemData = itemRef.item as Item;
				// Each ref's count is resolved per character and scene, so the same ref can cost
				// different amounts.
				int requiredItemCount = itemRef.GetRequiredItemCount(character, this.scene);
				if (itemRef.consumeItem && character.itemInventory && itemData)
				{
					ItemTicket itemTicket = itemData as ItemTicket;
					// Entrance tickets are not removed from the inventory. Instead the entrance
					// ticket timer's `chargeCount` drops by the count, and nothing is spent while
					// the free-entrance signal timer is playing.
					if (itemTicket && itemTicket.ticketType == TicketType.Entrance)
					{
						if (!character.freeEntranceTicketTimerSignal.isPlaying)
							character.entranceTicketTimer.chargeCount -= requiredItemCount;
					}
					else
					{
						// The callback marks the item `Consumed` once its count reaches zero or
						// below. It logs the old and new counts when system logging is on, and
						// always marks the `Count` field dirty.
						character.itemInventory.DecreaseItemCount(itemData.templateId, requiredItemCount,
						(consumed, oldCount, newCount) =>
						{
							Item item = consumed as Item;
							if (item && newCount <= 0)
							{
								item.itemStatus = ItemStatus.Consumed;
							}
							if (character.useSystemLog)
							{
								character.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "Teleport.Consume"
								, string.Empty, "OldCount", oldCount.ToString(), "NewCount", newCount.ToString()).AddLogValues(consumed, "Item");
							}

							consumed.MakeDirty(0f, false, "Count");
						});
					}
				}
			}

			// The timer step runs after the items, so if an error returns early here the items
			// have already been deducted.
			if (this.consumeTimer && !string.IsNullOrEmpty(this.requiredTimer))
			{
				if (character.timers == null)
				{
					LogMon.LogError("PortalRequirements.Consume() error : timer (" + this.requiredTimer + "), character (" + character.debugInfo + "), character.timers is null !!!");
					return;
				}

				NorneFen.Timer timer = character.timers.GetTimer(this.requiredTimer);
				if (timer == null || !timer.isPlaying)
				{
					LogMon.LogError("PortalRequirements.Consume() error : timer (" + this.requiredTimer + "), character (" + character.debugInfo + "), character.timers is not playing !!!");
					return;
				}

				// Completing the timer is how the timer requirement is spent.
				timer.Complete();
			}
		}
		#endregion consume
	}


}
