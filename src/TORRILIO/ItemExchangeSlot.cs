/*
 * Extends an exchange slot with a currency cost and a pay-to-finish option. The slot price is
 * copied from the exchange data whenever that data changes, charged once the base conditions pass,
 * and refunded on a successful cancel. The finish price is recomputed from the timer's remaining
 * time on each read. The result item can come from the exchange data's drop table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;

namespace TORRILIO
{
	[JsonObject(MemberSerialization.OptIn)]
	public class ItemExchangeSlot : NorneFen.GDK.ItemExchangeSlot
	{
		/// <summary>
		/// Serialized to JSON; copied from the exchange data's price in OnChangeExchangeData.
		/// </summary>
		[DataObservable]
		[JsonProperty]
		public Currency exchangePrice = new Currency();
		
	    /// <summary>
	    /// A single reused instance that finishPrice returns and overwrites on each read.
	    /// </summary>
	    [NonSerialized]
        protected Currency mFinishPrice = new Currency();
		
	    public ItemExchangeSlots exchangeSlots { get { return base.exchangeSlots as ItemExchangeSlots; } }

	    [DataObservable]
	    public Currency finishPrice
	    {
	        get
	        {
	            // Copies the time currency and then sets the count from the remaining hours, so a
	            // reference kept from an earlier read changes whenever finishPrice is read again.
	            mFinishPrice.CopyFrom(CurrencyManager.instance.timeToCurrency);
                mFinishPrice.currencyCount = CurrencyManager.instance.timeToCurrency.HourToCurrency((float)timer.remainTime.TotalHours);
				return mFinishPrice;
	        }
	    }
        
        
	    [DataObservable]
        public CommonRequirements slotRequirement { get { return exchangeSlots.GetSlotRequirement(slotIndex); } }
        
	    protected override bool CheckCondition(params NorneFen.GDK.ItemBag[] itemBags)
	    {
	        if (base.CheckCondition(itemBags) == false)
	            return false;

	        // Charges the price only after the base check passes; a failed charge fails the
	        // condition.
	        return exchangePrice.Decrease(1, "ExchangeSlot.Price", string.Empty,
                "TargetItem", targetItem.item ? targetItem.item.debugInfo : string.Empty,
                "ExchangeSlot", debugInfo);
	    }

		protected override void OnSucceedCancel(NorneFen.GDK.ItemBag itemBag)
		{
	        if (exchangeSlots.owner && exchangeSlots.owner.useSystemLog)
                exchangeSlots.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeSlot.Cancel.Success", string.Empty, "category", "ItemExchange")
	                .AddLogValues(this, "ItemExchangeSlot");

	        // Refunds the price on cancel; a failed refund is only logged.
	        if (exchangePrice.Increase(1, "ExchangeSlot.Cancel", string.Empty,
                    "TargetItem", targetItem.item ? targetItem.item.debugInfo : string.Empty,
                    "ExchangeSlot", debugInfo) == false)
	        {
	            LogMon.LogError("ItemExchangeSlot.OnSucceedCancel() error : Slot (" + debugInfo + ") failed to return price !!!");
	        }
		}

	    protected override void OnChangeExchangeData()
	    {
	        base.OnChangeExchangeData();

	        TORRILIO.ItemExchangeData exchangeData = itemExchangeData as TORRILIO.ItemExchangeData;
	        // Data that is not TORRILIO exchange data carries no price, so the slot price is
	        // reset.
	        if (exchangeData == null)
	            exchangePrice.Reset();
	        else
                exchangePrice.CopyFrom(exchangeData.price);
	    }
        
        
        protected override NorneFen.GDK.Item CreateResultItem()
        {
            Item item = null;
            TORRILIO.ItemExchangeData itemExchangeData2 = itemExchangeData as TORRILIO.ItemExchangeData;
            if (itemExchangeData2 == null || itemExchangeData2.targetItemDrop == null)
            {
                item = base.CreateResultItem() as Item;
            }
            else
            {
                // Pooled list, returned to the pool on both paths below.
                var _itemDropList = ObjectPoolManager.New<List<Item>>(int.MaxValue);
				_itemDropList.Clear();
                itemExchangeData2.targetItemDrop.SpawnItems<TORRILIO.Item>(_itemDropList, 1F, 1F, null, true);
                // An empty roll falls back to the base result item and returns it directly,
                // without the unknown check below.
                if (_itemDropList.Count == 0)
                {
                    ObjectPoolManager.Return(_itemDropList);
                    return base.CreateResultItem();
                }

                // More than one spawned item is logged as an error; only the first is used.
                if (_itemDropList.Count > 1)
                    LogMon.LogError("ItemExchangeSlot.CreateResultItem() error : spawned item count is " + _itemDropList.Count + ". ItemExchangeSlots (" + exchangeSlots.debugInfo + "), ExchangeName (" + itemExchangeData2.exchangeName + ") !!!");

                item = _itemDropList[0];
                _itemDropList.Clear();
                ObjectPoolManager.Return(_itemDropList);
            }

            if (item && item.dropAsUnknown)
                item.isUnknown = true;
            
            return item;
        }


        public void UpdateFinishPrice()
        {
            // The left operand reads the old count before finishPrice recomputes into the same
            // object, so the update fires only when the count has changed, and it carries the
            // fresh value.
            if (mFinishPrice.currencyCount != finishPrice.currencyCount)
                this.UpdateData("finishPrice", mFinishPrice);
        }

        public bool FinishNow()
        {
            // Pays the finish price first; if that fails, the timer is left untouched.
            if (finishPrice.Decrease(1, "ExchangeSlot.Finish", string.Empty,
                    "TargetItem", targetItem.item ? targetItem.item.debugInfo : string.Empty,
                    "ExchangeSlot", debugInfo) == false)
                return false;

            // An active timer is unpaused, set to zero remaining time and updated; an inactive
            // timer completes the exchange directly.
            if (timer.isActive)
            {
                if (timer.isPaused)
                    timer.ResetPaused();
                timer.SetRemainTime_EndValue(0f);
				timer.UpdateTime();
            }
            else
            {
                CompleteExchange();
            }

            return true;
		}
    }
}
