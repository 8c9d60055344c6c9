/*
 * Lists the enabled exchange recipes of an ItemExchangeBase as grid cells. RefreshExchange filters
 * the recipes into itemExchangeData, sizes the grid and builds it. The cells read their data from
 * this list by paged index. Setting selectedExchangeData notifies observers and has each visible
 * cell recompute its highlight. Cell clicks come back through OnClickItem to onClickItem
 * listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Grid;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemExchange")]
    public class UIItemExchange : NorneFen.Grid.Grid 
    {
        public bool showAll = false;

        public ItemExchangeBase itemExchange;
        public ItemBag itemBag;

        public List<ItemExchangeData> itemExchangeData = new List<ItemExchangeData>();
        public EventDelegates1<UIItemExchangeItem> onClickItem = new EventDelegates1<UIItemExchangeItem>();

        private ItemExchangeData mSelectedExchangeData = null;
        [DataObservable]
        public ItemExchangeData selectedExchangeData
        {
            get { return mSelectedExchangeData; }
            set 
            {
                // Assigning the same value skips both the notification and the cell refresh.
                if (mSelectedExchangeData == value) return;
                mSelectedExchangeData = value;
                this.UpdateData("selectedExchangeData", selectedExchangeData);
                for (int i = 0; i < mVisibleItems.Count; i++)
                {
                    // Assumes every visible cell is a UIItemExchangeItem.
                    UIItemExchangeItem exItem = mVisibleItems[i] as UIItemExchangeItem;
                    exItem.RefreshSelected();
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            // Builds only if the list was not already built.
            if (!listInitialized)
                RefreshExchange();
        }

        // Refresh Exchange
        public void RefreshExchange()
        {
            ClearList();
            itemExchangeData.Clear();
            // Without an exchange source the list stays cleared and empty.
            if (!itemExchange) return;
            for (int i = 0; i < itemExchange.exchangeCount; i++)
            {
                ItemExchangeData data = itemExchange.GetExchangeData(i);
                if (!data.enabled) continue;
                // A recipe is skipped when its target item is not marked as usable in exchange.
                if (data.targetItem.item && !data.targetItem.item.itemUse.inExchange) continue;
                // In upgrade mode, with a bag and without showAll, a recipe is listed only when
                // the bag holds at least one of its upgrade item. A count of 0 hides it.
                if (showAll || !itemBag || !itemExchange.isUpgrade) itemExchangeData.Add(data);
                else if (itemBag.GetItemCount<Item>(data.upgradeItem.templateGuid) > 0) itemExchangeData.Add(data);
            }
            SetupSize(itemExchangeData.Count);
            InitList();
            itemExchange.onBaseExchangeItem.Add(OnChangeExchange);
        }

        protected override void OnDestroy()
        {
            if (itemExchange) itemExchange.onBaseExchangeItem.Remove(OnChangeExchange);
            base.OnDestroy();
        }

        public virtual void OnClickItem(UIItemExchangeItem exchangeItem)
        {
            onClickItem.Invoke(exchangeItem);
        }

        protected virtual void OnChangeExchange(ItemExchangeBase itemExchange, ItemExchangeData exchangeData)
        {
        }
    }
}
