/*
 * One cell of a UIItemExchangeSlots grid, showing a single timed exchange slot. RefreshItem
 * fetches the slot by paged index, works out observable state flags from its target item and
 * timer, and fills an optional UIItem template with the result item if there is one, otherwise the
 * target item and its count. Clicks on the cell or the template go to the grid's onClickSlot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NorneFen.Grid;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemExchangeSlot")]
    public class UIItemExchangeSlot : NorneFen.Grid.GridItem 
    {
        [NonSerialized]
        [DataObservable]
        public ItemExchangeSlot slot;

        public Transform uiItemParent;
        public string uiItemTemplate;

        protected UIItem mUiItem = null;

        [NonSerialized] [DataObservable]
        public bool isOccupied = true;
        [NonSerialized] [DataObservable]
        public bool isReady = true;
        [NonSerialized] [DataObservable]
        public bool isProgress = true;
        [NonSerialized] [DataObservable]
        public bool isReadyOrProgress = true;
        [NonSerialized] [DataObservable]
        public bool isDone = true;
        [NonSerialized] [DataObservable]
        public bool isEmpty = true;
        [NonSerialized] [DataObservable]
        public string itemName = string.Empty;

        public UIItemExchangeSlots uiSlots { get { return mGrid as UIItemExchangeSlots; } }

        protected virtual void OnRefreshItem()
        {
        }

        protected override void OnDestroy()
        {
            // Only the click handler is detached here. The template is destroyed in ReleaseItem.
            base.OnDestroy();
            if (mUiItem) 
            {
                mUiItem.onClickTemplate.Remove(OnClickUIItem);
                mUiItem = null;
            }
        }

        protected override void InitItem()
        {
            base.InitItem();
            RefreshItem();
        }

        protected override void ReleaseItem()
        {
            base.ReleaseItem();
            slot = null;
            if (mUiItem) 
            {
                mUiItem.onClickTemplate.Remove(OnClickUIItem);
                UIManager.Destroy(mUiItem.gameObject);
                mUiItem = null;
            }
        }

        public void RefreshItem()
        {
            slot = uiSlots.GetSlot(pagedIndex);

            // Example: a slot with a valid target whose timer is active is occupied, in progress
            // and readyOrProgress, but not done.
            isOccupied = slot != null && slot.targetItem.isValid;
            isEmpty = !isOccupied;
            // This flag does not require an occupied slot: an empty slot whose timer has neither
            // ended nor started also counts as ready.
            isReady = slot != null && !slot.timer.isEnded && !slot.timer.isActive;
            isDone = isOccupied && slot != null && slot.timer.isEnded && !slot.timer.isActive;
            isProgress = isOccupied && !isDone && slot.timer.isActive;
            isReadyOrProgress = isOccupied && !isDone;

            if (!mUiItem && !string.IsNullOrEmpty(uiItemTemplate) && uiItemParent)
            {
                mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemTemplate, uiItemParent);
                if (mUiItem) mUiItem.onClickTemplate.Add(OnClickUIItem);
            }

            // The template is destroyed when the cell is released, since its parent may not be this
            // cell.
            if (mUiItem)
            {
                // A count of -1 is used when the template shows a result item or nothing. Only the
                // target item shows its real count.
                mUiItem.itemCount = -1;
                if (slot == null) mUiItem.item = null;
                else if (slot.resultItem.isValid) mUiItem.item = slot.resultItem.item;
                else if (slot.targetItem.isValid)
                {
                    mUiItem.item = slot.targetItem.item;
                    mUiItem.itemCount = slot.targetItem.itemCount;
                }
                itemName = mUiItem.item ? mUiItem.item.templateName : string.Empty;
            }
            else itemName = slot != null && slot.targetItem.isValid ? slot.targetItem.item.templateName : string.Empty;

            // The hook runs before UpdateData, so any changes a subclass makes there are included
            // in the notification.
            OnRefreshItem();
            this.UpdateData();
        }

        protected virtual void OnChangeSlot(ItemExchangeSlot slot)
        {
            RefreshItem();
        }

        protected virtual void OnClickUIItem(UITemplateRef uiTemplate)
        {
            uiSlots.OnClickItem(this);
        }

        protected override void OnClickItem(PointerEventData eventData)
        {
            base.OnClickItem(eventData);
            uiSlots.OnClickItem(this);
        }
    }
}
