/*
 * Item bag grid that adds a selection set and, for D.selfCharacter's own bag, an extra expand
 * slot. Selection lives in mSelectedItems. Rows read it through IsSelectedItem, and
 * RefreshSelectedItems or ClearSelectedItem push it to the visible UIItemBagItem rows.
 */
using NorneFen;
using NorneFen.GDK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TORRILIO
{
    public class UIItemBag : NorneFen.GDK.UIItemBag
    {
        public bool isExpandable = false;

        Item mSelectedItem = null;
        public Item selectedItem
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                // Makes this item the whole selection and refreshes the visible rows.
                mSelectedItem = value;
                AddSelectedItem(value, true);
                RefreshSelectedItems();
            }
        }

        HashSet<Item> mSelectedItems = new HashSet<Item>();
        public HashSet<Item> selectedItems
        {
            get
            {
                // Returns a copy, so callers cannot change the internal set.
                return new HashSet<Item>(mSelectedItems);
            }
        }

        protected override void OnChangeBag(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
        {
            base.OnChangeBag(itemBag, index, item);
        }

        public override void InitList()
        {
            var _itemBag = itemBag as ItemBag;
            // One extra slot appears only for an expandable ItemBag owned by D.selfCharacter that
            // still has bonus slots left; with 2 bonus slots of a maximum 5 it gets 1, and at 5 of
            // 5 it gets 0.
            addSlotCount = isExpandable && _itemBag && _itemBag.owner == D.selfCharacter && _itemBag.bonusSlotCount < _itemBag.maxBonusSlotCount ? 1 : 0;
            base.InitList();
        }

        protected override void BuildList()
        {
            base.BuildList();
        }

        /// <summary>
        /// Does not refresh the rows, so callers follow it with RefreshSelectedItems; with clear
        /// set to true the new item replaces the whole selection.
        /// </summary>
        public void AddSelectedItem(Item item, bool clear = false)
        {
            if (clear)
            {
                mSelectedItems.Clear();
            }

            if (!mSelectedItems.Contains(item))
            {
                mSelectedItems.Add(item);
            }
        }

        public void RemoveSelectedItem(Item item)
        {
            mSelectedItems.Remove(item);
        }

        public void ClearSelectedItem()
        {
            mSelectedItems.Clear();
            for (int i = 0; i < mVisibleItems.Count; i++)
            {
                // Every visible entry is expected to be a UIItemBagItem.
                var item = mVisibleItems[i] as UIItemBagItem;
                item.RefreshItem();
                item.UpdateSelected();
            }
        }

        public bool IsSelectedItem(Item item)
        {
            return mSelectedItems.Contains(item);
        }

        public void RefreshSelectedItems()
        {
            foreach (UIItemBagItem item in mVisibleItems)
            {
                item.UpdateSelected();
            }
        }
    }
}
