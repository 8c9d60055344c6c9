using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.Network;

namespace NorneFen.GDK
{
    /// <summary>
    /// Exchange slots of one slot type. There is a slot for each of the maxSlotCount places, empty
    /// until an exchange is added to it; a slot's timer running out completes its exchange.
    /// </summary>
    public class ItemExchangeSlotsGeneric<T> : ItemExchangeSlotsBase where T : ItemExchangeSlot, new()
    {
        private List<T> mSlots = new List<T>();

        /// <summary>
        /// Raised after a slot's timer ran out and its exchange completed.
        /// </summary>
        public EventDelegates2<ItemExchangeSlotsBase, T> onCompleteExchange = new EventDelegates2<ItemExchangeSlotsBase, T>();

        #region Properties

        [NetworkData((byte)NetworkData.Slots, true)]
        public List<T> slots
        {
            get { return mSlots; }
            set
            {
                mSlots = value ?? new List<T>();
                for (int i = 0; i < mSlots.Count; i++)
                {
                    if (mSlots[i] != null)
                        SetupSlot(mSlots[i], i);
                }
            }
        }

        /// <summary>
        /// Number of slots holding an exchange, running or done.
        /// </summary>
        [DataObservable]
        public int slotCount
        {
            get
            {
                int count = 0;
                for (int i = 0; i < mSlots.Count; i++)
                {
                    if (!IsEmptySlot(mSlots[i]))
                        count++;
                }
                return count;
            }
        }

        public override bool isLoadingLinkedNetworkData
        {
            get
            {
                for (int i = 0; i < mSlots.Count; i++)
                {
                    if (mSlots[i] != null && mSlots[i].isLoadingNetworkData)
                        return true;
                }
                return false;
            }
        }

        #endregion

        #region Slots

        public override ItemExchangeSlot GetSlot(int index, bool create)
        {
            if (index < 0)
                return null;

            if (index < mSlots.Count)
                return mSlots[index];

            if (!create || index >= maxSlotCount)
                return null;

            while (mSlots.Count <= index)
                AddSlot();
            return mSlots[index];
        }

        /// <summary>
        /// Puts the exchange in the first empty slot; with checkSlotCount only a slot below
        /// maxSlotCount is used, otherwise a slot is added when none is empty. Null when no slot
        /// could be had.
        /// </summary>
        public T AddExchangeSlot(ItemExchangeData exchangeData, bool checkSlotCount)
        {
            if (exchangeData == null)
                return null;

            ValidateSlots();

            for (int i = 0; i < mSlots.Count; i++)
            {
                if (checkSlotCount && i >= maxSlotCount)
                    break;

                var slot = mSlots[i];
                if (!IsEmptySlot(slot))
                    continue;

                slot.itemExchangeData = exchangeData;
                return slot;
            }

            if (checkSlotCount)
                return null;

            var newSlot = AddSlot();
            onChangeSlots.Invoke(this);
            newSlot.itemExchangeData = exchangeData;
            return newSlot;
        }

        /// <summary>
        /// Empties the slot; it stays in its place for the next exchange.
        /// </summary>
        public void RemoveExchangeSlot(T slot)
        {
            if (slot == null || !mSlots.Contains(slot))
                return;

            slot.Clear();
            ValidateSlots();
        }

        /// <summary>
        /// Moves the result of a done exchange into the bag and empties the slot.
        /// </summary>
        public bool CommitResultItem(T slot, ItemBag itemBag)
        {
            if (slot == null || !itemBag || !mSlots.Contains(slot))
                return false;

            var resultItem = slot.resultItem.item;
            if (!resultItem)
                return false;

            if (!itemBag.AddItem(resultItem, true, null, "ExchangeSlot.Commit"))
                return false;

            // Adding to the bag takes the item out of this container through RemoveItem, unless it
            // was stacked into another item of the bag.
            if (slot.resultItem.instanceId != Guid.Empty)
                slot.resultItem.item = null;

            if (owner && owner.useSystemLog)
                owner.AddSystemLog(NetworkSystemLogLevel.Information, "ExchangeSlot.Commit", string.Empty, "category", "ItemExchange").AddLogValues(slot, "ItemExchangeSlot");

            slot.Clear();
            ValidateSlots();
            this.MakeDirty(0f);
            onChangeSlot.Invoke(slot);
            return true;
        }

        /// <summary>
        /// Runs every running slot timer out at once, which completes their exchanges.
        /// </summary>
        public void CompleteTimers()
        {
            for (int i = 0; i < mSlots.Count; i++)
            {
                var slot = mSlots[i];
                if (slot != null && slot.timer.isActive)
                    slot.timer.Complete();
            }
        }

        public override void ValidateSlots()
        {
            // Empty places are kept up to maxSlotCount; slots past it stay only while they hold an
            // exchange.
            for (int i = mSlots.Count - 1; i >= maxSlotCount; i--)
            {
                if (IsEmptySlot(mSlots[i]))
                    mSlots.RemoveAt(i);
                else
                    break;
            }
            while (mSlots.Count < maxSlotCount)
                mSlots.Add(new T());

            for (int i = 0; i < mSlots.Count; i++)
            {
                if (mSlots[i] == null)
                    mSlots[i] = new T();

                var slot = mSlots[i];
                SetupSlot(slot, i);

                if (slot.resultItem.instanceId != Guid.Empty)
                {
                    var item = slot.resultItem.item;
                    if (item && !item.IsLoadingNetworkData())
                    {
                        if (IsValidateItem(slot, item, "ResultItem"))
                            HoldItem(item);
                        else
                            slot.resultItem.item = null;
                    }
                }

                for (int j = slot.sourceItems.Count - 1; j >= 0; j--)
                {
                    var sourceRef = slot.sourceItems[j];
                    if (sourceRef == null)
                    {
                        slot.sourceItems.RemoveAt(j);
                        continue;
                    }

                    var item = sourceRef.item;
                    if (item && !item.IsLoadingNetworkData())
                    {
                        if (IsValidateItem(slot, item, "SourceItem"))
                            HoldItem(item);
                        else
                            slot.sourceItems.RemoveAt(j);
                    }
                }
            }
        }

        /// <summary>
        /// Whether an item referenced by a slot may stay there; an item of another container may
        /// not.
        /// </summary>
        protected virtual bool IsValidateItem(ItemExchangeSlot slot, Item item, string itemType)
        {
            if (!item)
                return false;

            if (item.itemContainer != null && item.itemContainer != (IItemContainer)this)
            {
                LogMon.LogError("ItemExchangeSlots.IsValidateItem() error : Slot (" + slot.debugInfo
                    + "), " + itemType + " (" + item.debugInfo + ") is in other container (" + item.itemContainer.debugInfo + ") !!!");
                return false;
            }

            return true;
        }

        static bool IsEmptySlot(T slot)
        {
            return slot == null || (string.IsNullOrEmpty(slot.exchangeId) && slot.resultItem.instanceId == Guid.Empty && slot.sourceItems.Count == 0);
        }

        T AddSlot()
        {
            var slot = new T();
            mSlots.Add(slot);
            SetupSlot(slot, mSlots.Count - 1);
            return slot;
        }

        void SetupSlot(T slot, int index)
        {
            slot.exchangeSlots = this;
            slot.slotIndex = index;
            slot.timer.container = slot;
            slot.timer.onComplete.Remove(OnCompleteSlotTimer);
            slot.timer.onComplete.Add(OnCompleteSlotTimer);
        }

        void HoldItem(Item item)
        {
            if (item.itemContainer == (IItemContainer)this)
                return;

            item.SetItemContainer(this, 0);
            item.rootTransform.SetParent(transform);
            item.rootTransform.localPosition = Vector3.zero;
            item.rootTransform.localRotation = Quaternion.identity;
            item.rootTransform.localScale = Vector3.one;
        }

        void OnCompleteSlotTimer(Timer timer)
        {
            for (int i = 0; i < mSlots.Count; i++)
            {
                var slot = mSlots[i];
                if (slot == null || slot.timer != timer)
                    continue;

                // A slot without an exchange, or already holding its result, has nothing to
                // complete.
                if (slot.itemExchangeData == null || slot.resultItem.instanceId != Guid.Empty)
                    return;

                slot.CompleteExchange();
                this.MakeDirty(0f);
                onCompleteExchange.Invoke(this, slot);
                return;
            }
        }

        #endregion

        #region Item Container

        public override Item GetItem(int index)
        {
            var slot = GetSlot(index, false);
            return slot != null ? slot.resultItem.item : null;
        }

        public override bool SetItem(Item item, int index, out Item oldItem)
        {
            oldItem = null;
            return AddItem(item);
        }

        /// <summary>
        /// Takes back an item that a slot refers to, as when it was loaded from the server; an item
        /// no slot refers to is refused.
        /// </summary>
        public override bool AddItem(Item item)
        {
            if (!item)
                return false;

            for (int i = 0; i < mSlots.Count; i++)
            {
                var slot = mSlots[i];
                if (slot == null)
                    continue;

                ItemInstanceReferer itemRef = null;
                if (slot.resultItem.instanceId == item.instanceId)
                    itemRef = slot.resultItem;
                else
                    itemRef = slot.sourceItems.Find(x => x != null && x.instanceId == item.instanceId);

                if (itemRef == null)
                    continue;

                itemRef.item = item;
                HoldItem(item);
                onChangeSlot.Invoke(slot);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The slot holding the item lets it go.
        /// </summary>
        public override bool RemoveItem(Item item)
        {
            if (!item || item.itemContainer != (IItemContainer)this)
                return false;

            for (int i = 0; i < mSlots.Count; i++)
            {
                var slot = mSlots[i];
                if (slot == null)
                    continue;

                var found = false;
                if (slot.resultItem.instanceId == item.instanceId)
                {
                    slot.resultItem.item = null;
                    found = true;
                }
                else
                {
                    found = slot.sourceItems.RemoveAll(x => x != null && x.instanceId == item.instanceId) > 0;
                }

                if (found)
                {
                    item.ResetItemContainer(true);
                    this.MakeDirty(0f);
                    onChangeSlot.Invoke(slot);
                    return true;
                }
            }

            // Not referred to by any slot, but still attached here.
            item.ResetItemContainer(true);
            return true;
        }

        public override void ClearSubData()
        {
            var itemManager = ItemManager.instance;
            for (int i = 0; i < mSlots.Count; i++)
            {
                var slot = mSlots[i];
                if (slot == null)
                    continue;

                if (itemManager)
                {
                    // Only items already loaded are dropped; nothing is requested for this.
                    RemoveLoadedItem(itemManager, slot.resultItem);
                    for (int j = 0; j < slot.sourceItems.Count; j++)
                        RemoveLoadedItem(itemManager, slot.sourceItems[j]);
                }

                if (TimerManager.instance)
                    TimerManager.instance.RemoveTimer(slot.timer);
            }

            mSlots.Clear();
            ValidateSlots();
            onChangeSlots.Invoke(this);
        }

        void RemoveLoadedItem(ItemManager itemManager, ItemInstanceReferer itemRef)
        {
            if (itemRef == null || itemRef.instanceId == Guid.Empty)
                return;

            var item = itemManager.GetInstance(itemRef.instanceId);
            if (!item)
                return;

            if (item.itemContainer == (IItemContainer)this)
                item.ResetItemContainer(false);
            itemManager.RemoveInstance(item);
        }

        #endregion

        #region Network

        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);

            ValidateSlots();
            onChangeSlots.Invoke(this);
        }

        public override void AddSystemLogValue(NetworkSystemLog systemLog, string key)
        {
            base.AddSystemLogValue(systemLog, key);
            systemLog.AddLogValue(key + ".SlotCount", slotCount.ToString());
        }

        #endregion
    }
}
