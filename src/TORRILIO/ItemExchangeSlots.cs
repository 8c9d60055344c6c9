/*
 * Manages a set of exchange slots with unlock requirements per slot index. Items entering a slot
 * must have Normal status, and source items are marked Consumed when they complete. ExpandSlot
 * pays the requirement for the next slot index and raises maxSlotCount by one.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;


namespace TORRILIO
{
	public class ItemExchangeSlots : ItemExchangeSlotsGeneric<ItemExchangeSlot>
	{
        /// <summary>
        /// Index i holds the requirement for slot i; indexes past the end have none.
        /// </summary>
        public List<CommonRequirements> slotRequirements = new List<CommonRequirements>();

		public ItemExchange itemExchange { get { return base.itemExchange as ItemExchange; } }

		[DataObservable]
		public CommonRequirements slotRequirement { get { return GetSlotRequirement(maxSlotCount); } }
        
		/// <summary>
		/// Timers count only for slots owned by the local character.
		/// </summary>
		public override bool timerValid { get { return base.timerValid && owner == D.selfCharacter; } }

		protected override bool IsValidateItem(NorneFen.GDK.ItemExchangeSlot slot, NorneFen.GDK.Item _item, string itemType)
		{
			if (base.IsValidateItem(slot, _item, itemType) == false)
				return false;

			Item item = _item as Item;

			// Only Normal items are accepted; other statuses are logged as errors and rejected.
			if (item.itemStatus != ItemStatus.Normal)
			{
				LogMon.LogError("ItemExchangeSlots.IsValidateItem() error : Slot (" + slot.debugInfo
					+ "), " + itemType + " (" + item.debugInfo + "). Invalid ItemStatus ");
				return false;
			}

			return true;
		}

		public override void OnCompleteSource(NorneFen.GDK.ItemExchangeSlot slot, NorneFen.GDK.Item sourceItem)
		{
			base.OnCompleteSource(slot, sourceItem);

			if (sourceItem is Item)
				(sourceItem as Item).itemStatus = ItemStatus.Consumed;
		}

	    public CommonRequirements GetSlotRequirement(int slotIndex)
        {
			return slotIndex < slotRequirements.Count ? slotRequirements[slotIndex] : null;
        }

		public bool ExpandSlot()
		{
			CommonRequirements slotRequirement = this.slotRequirement;
            if (slotRequirement == null)
            	return false;

            // The first valid price that is not covered plays the not-enough-currency feedback and
            // stops the expansion; invalid prices are ignored.
            foreach (Currency requirementPrice_i in slotRequirement.prices)
            {
                if (requirementPrice_i.isValid == false || requirementPrice_i.hasEnough)
                    continue;

                CurrencyManager.instance.PlayNotEnoughCurrency(requirementPrice_i);
                return false;
            }

            if (slotRequirement.isSatisfied == false)
        		return false;

            slotRequirement.Consume(D.selfCharacter);

			// e.g. with 3 requirements and maxSlotCount 2, index 2 is paid and the count becomes
			// 3; the next call finds no requirement and returns false.
			maxSlotCount++;

			// Pushes the requirement for the new next slot to observers.
			this.UpdateData("slotRequirement", this.slotRequirement);

            if (owner && owner.useSystemLog)
                owner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeSlot.ExpandSlot", string.Empty,
                    "SlotCount", maxSlotCount.ToString());

            return true;
		}
    }
}
