/*
 * A consumable item: potions restore points, and other types extend timers on the owning
 * character. _UseItem checks the owner and its status, applies the effect for usableType, plays
 * the FX, writes a periodic system log and takes one from the count, marking the item Consumed on
 * its last use. Potion price, stack cap and buy limit are derived from the owner's
 * factorContainer, or from D.selfCharacter when the item has no owner, such as in a shop.
 */
using UnityEngine;
using System.Collections.Generic;

using NorneFen.Network;
using NorneFen.FX;
using NorneFen.GDK;
using NorneFen;

namespace TORRILIO
{
	public class ItemUsable : Item
	{
		public bool usableInInventory = false;
		public UsableItemType usableType;
		public FXSet useFX = null;
		public float timerAddTime = 0f;
		public int systemLogCounts = 20;
		public float pkRateScale = 1f;
		/// <summary>
		/// Editor-set list of statuses in which the item may be used; mUsable mirrors it as a set,
		/// rebuilt lazily in _UseItem, and an empty set allows any status.
		/// </summary>
		public CharacterStatus[] usableStatus = new CharacterStatus[1];

		HashSet<CharacterStatus> mUsable = new HashSet<CharacterStatus>();

		void Setup()
		{
			mUsable.Clear();

			for (int i = 0; i < usableStatus.Length; ++i)
				mUsable.Add(usableStatus[i]);
		}

		public override ItemType itemType
		{
			get
			{
				return ItemType.Usable;
			}
		}

		public override float currencyCountScale
		{
			get
			{
				return base.currencyCountScale;
			}
		}

		public override float currencyCountDelta
		{
			get 
			{
				// Potions get cheaper by the PotionPrice factor: with a base delta of 0 and
				// PotionPrice 5, the delta is -5.
				if (usableType == UsableItemType.HPPotion || usableType == UsableItemType.MPPotion)
				{
					if (owner)
						return -owner.factorContainer.PotionPrice + base.currencyCountDelta;
					else if (D.selfCharacter)
						return -D.selfCharacter.factorContainer.PotionPrice + base.currencyCountDelta;
				}

				return base.currencyCountDelta;
			}
		}

		public override bool isUsable
		{
			get
			{
				ItemUsable template = this.template as ItemUsable;
				// The status check is asked of the template item rather than of this instance.
				return owner && template.IsUsableStatus(owner.status);
			}
		}

		public override int maxStackCount
		{
			get
			{
				if (usableType != UsableItemType.HPPotion)
					return base.maxStackCount;

				if (!owner && !D.selfCharacter)
					return base.maxStackCount;

				Character character = owner ? owner : D.selfCharacter;
				// The HP potion stack cap equals the PotionCount factor, truncated to an int.
				return (int)character.factorContainer.PotionCount;
			}
		}

		public override int maxBuyCount
		{
			get
			{
				if (usableType != UsableItemType.HPPotion && usableType != UsableItemType.MPPotion)
					return base.maxBuyCount;

				if (!owner && !D.selfCharacter)
					return base.maxBuyCount;

				Character character = owner ? owner : D.selfCharacter;
				int potionCounts = 0;
			
				List<NorneFen.GDK.Item> slots = character.itemInventory.slots;
				// Sums the counts of every inventory slot holding a usable of this same type.
				for (int i = 0; i < slots.Count; ++i)
				{
					ItemUsable usable = slots[i] as ItemUsable;
					if (!usable || usable.usableType != usableType)
						continue;

					potionCounts += usable.itemCount;
				}

				// Remaining room, floored at 0: with a cap of 10 while holding stacks of 3 and 4,
				// at most 3 more can be bought. For MP potions the cap is the base maxStackCount.
				return Mathf.Max(0, maxStackCount - potionCounts);
			}
		}

		public bool IsUsableStatus(CharacterStatus status)
		{
			if (usableType == UsableItemType.HPPotion || usableType == UsableItemType.MPPotion)
			{
				// A positive Potionless factor blocks potions, but only for an owned item.
				if (owner && owner.factorContainer.Potionless > 0f)
					return false;
			}

			return mUsable.Count == 0 || mUsable.Contains(status);
		}

		protected override bool _UseItem(bool playCoolTime)
		{
			// The lengths differ before the first use, which builds the set.
			if (usableStatus.Length != mUsable.Count)
				Setup();

			Character character = owner;
			if (!character)
				return false;

			if (!IsUsableStatus(character.status))
				return false;

			float pointDelta = character ? character.factorContainer.PotionPoint : 0f;
			// The scale is 1 plus the PotionPointScale factor, so a factor of 0.2 gives 1.2;
			// PotionPoint is passed as a flat delta.
			float pointScale = 1f + (character ? character.factorContainer.PotionPointScale : 1f);

			switch (usableType)
			{
				case UsableItemType.HPPotion:
				{
					float oldHP = itemFactorContainer.HP;
					character.pointContainer.ApplyValues(itemFactorContainer, false, pointScale, pointDelta);
				}
				break;

				case UsableItemType.MPPotion:
					character.pointContainer.ApplyValues(itemFactorContainer, false, pointScale, pointDelta);
					break;

				case UsableItemType.OracleEye:
					character.AddOracleEyeTime(timerAddTime, false);
					break;

				case UsableItemType.PKDefense:
					character.AddPKTime(timerAddTime, false);
					break;

				case UsableItemType.FreeEntrance:
					character.freeEntranceTicketTimerSignal.signalSprite = iconSprite;
					character.freeEntranceTicketTimerSignal.AddSignalTime(timerAddTime, character, false);
					break;
			}

			if (useFX && character && character.actor && character.actor.actorRes)
				character.actor.actorRes.PlayFX(useFX);

			// The check uses the count before this use, so with 20 a log is written when itemCount
			// is 1, 21, 41 and so on.
			if (systemLogCounts > 0 && (itemCount-1) % systemLogCounts == 0)
			{
				if (character && character.useSystemLog)
					character.AddSystemLog(NetworkSystemLogLevel.Information, "UseItem").AddLogValues(this, "Item");
			}

			// The last unit is marked Consumed before the count drops to zero.
			if (itemCount == 1)
				itemStatus = ItemStatus.Consumed;

			--itemCount;
			return true;
		}
	}
}
