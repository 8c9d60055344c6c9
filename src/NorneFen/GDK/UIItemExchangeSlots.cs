/*
 * A grid with one cell per slot of an ItemExchangeSlotsBase. Assigning itemExchangeSlots moves the
 * change listeners from the old container to the new one and rebuilds the grid. Rebuilds wait
 * until Start has run. A single slot change only refreshes the visible cells, while a change to
 * the slot set rebuilds the whole grid. Cells fetch their slots through GetSlot and report clicks
 * through OnClickItem.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.Grid;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemExchangeSlots")]
    public class UIItemExchangeSlots : NorneFen.Grid.Grid 
    {
        private ItemExchangeSlotsBase mItemExchangeSlots;
        public ItemExchangeSlotsBase itemExchangeSlots 
        {
            get { return mItemExchangeSlots; }
            set 
            {
                ItemExchangeSlotsBase oldSlots = mItemExchangeSlots;
                // The listeners are moved only when the value really changes.
                if (this.CheckUpdateData(string.Empty, ref mItemExchangeSlots, value))
                    OnChangeExchangeSlots(oldSlots);
            }
        }

        /// <summary>
        /// Stops rebuilds before Start, when the grid is not ready. Start does the first build
        /// itself.
        /// </summary>
        private bool mStarted = false;

        public EventDelegates1<UIItemExchangeSlot> onClickSlot = new EventDelegates1<UIItemExchangeSlot>();

        protected override void Start()
        {
            base.Start();
            mStarted = true;
            if (itemExchangeSlots) RefreshSlots();
        }

        protected virtual void OnChangeExchangeSlots(ItemExchangeSlotsBase oldSlots)
        {
            if (oldSlots) 
            {
                oldSlots.onChangeSlot.Remove(OnChangeSlot);
                oldSlots.onChangeSlots.Remove(OnChangeSlots);
            }
            if (itemExchangeSlots) 
            {
                itemExchangeSlots.onChangeSlot.Add(OnChangeSlot);
                itemExchangeSlots.onChangeSlots.Add(OnChangeSlots);
            }
            RefreshSlots();
        }

        protected virtual void OnChangeSlot(ItemExchangeSlot slot)
        {
            // The slot count has not changed, so refreshing the visible cells is enough and no
            // rebuild is needed.
            RefreshItems();
        }

        protected virtual void OnChangeSlots(ItemExchangeSlotsBase oldSlots)
        {
            RefreshSlots();
        }

        protected virtual void RefreshSlots()
        {
            if (!mStarted) return;
            // Clears only a list that was already built.
            if (initialized) ClearList();
            if (itemExchangeSlots) 
            {
                // The grid is sized to the maximum slot count, so empty slots get cells too.
                SetupSize(itemExchangeSlots.maxSlotCount);
                base.InitList();
            }
        }

        protected override void OnDestroy()
        {
            if (mItemExchangeSlots)
            {
                mItemExchangeSlots.onChangeSlot.Remove(OnChangeSlot);
                mItemExchangeSlots.onChangeSlots.Remove(OnChangeSlots);
            }
            base.OnDestroy();
        }

        public void RefreshItems()
        {
            for (int i = 0; i < mVisibleItems.Count; i++)
            {
                UIItemExchangeSlot exSlot = mVisibleItems[i] as UIItemExchangeSlot;
                exSlot.RefreshItem();
            }
        }

        public virtual void OnClickItem(UIItemExchangeSlot slot)
        {
            onClickSlot.Invoke(slot);
        }

        public ItemExchangeSlot GetSlot(int index)
        {
            return itemExchangeSlots.GetSlot(index, true);
        }

    }
}
