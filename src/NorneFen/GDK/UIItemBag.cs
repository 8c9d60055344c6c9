/*
 * Grid that lists the slots of an ItemBag, plus addSlotCount extra cells, and keeps the list in
 * step with the bag. After initialization, assigning itemBag moves the slot-count and item-change
 * subscriptions to the new bag and rebuilds from page 1; Awake does this for a bag set in the
 * Inspector. A slot-count change runs InitList, which resizes the grid and rebuilds it fully. An
 * item change only rebuilds mItemList and refreshes the visible cells. BuildList can skip empty
 * slots and filter through isInList, and onBuildList hands listeners the live list before the grid
 * uses it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen.Grid;

namespace NorneFen.GDK
{
    //////////////////////////////////////// class UIItemBag ////////////////////////////////////////
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemBag")]
    public class UIItemBag : Grid.Grid
    {
        [SerializeField]        private ItemBag                 _itemBag;

        /// <summary>
        /// Extra cells beyond the bag's slots; cells past the item list report isOverSlot.
        /// </summary>
        public int                                              addSlotCount        = 0;
        public bool                                             skipEmpty           = false;

        public delegate bool    IsInList(Item item);
        /// <summary>
        /// Null keeps every slot. Unless skipEmpty is set, the filter is also called with null for
        /// empty slots.
        /// </summary>
        public                  IsInList                        isInList;

        public EventDelegates1<UIItemBagItem>                   onClickItem         = new EventDelegates1<UIItemBagItem>();
        public EventDelegates2<UIItemBag, List<Item>>           onBuildList         = new EventDelegates2<UIItemBag, List<Item>>();

        public List<ItemShortcutSlot>                           itemShortcutList    = new List<ItemShortcutSlot>();

        protected List<Item>                                    mItemList           = new List<Item>();

        /********************** interface members **********************/
        public ItemBag  itemBag
        {

            get {return _itemBag;}
            set
            {
                if (_itemBag == value)
                    return;
                ItemBag oldItemBag  = _itemBag;
                _itemBag    = value;
                // Before initialization the bag is only stored, and no subscription or rebuild
                // happens.
                if (initialized)    OnChangeItemBag(oldItemBag);
            }
        }

        public int      itemListSize        {get {return mItemList.Count;}}

        /********************** event handlers **********************/
        protected override void Awake()
        {
            base.Awake();

            if (itemBag)
                OnChangeItemBag(null);
        }

        protected override void Start()
        {
            base.Start();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the bag through the setter also removes this grid's handlers from it.
            itemBag = null;
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();
            itemBag = null;
        }

        /********************** private methods **********************/
        protected void OnChangeItemBag(ItemBag oldItemBag)
        {
            if (oldItemBag)
            {
                oldItemBag.onChangeSlotCount.Remove(OnChangeSlotCount);
                oldItemBag.onChangeItem.Remove(OnChangeBag);
            }

            if (itemBag)
            {
                itemBag.onChangeSlotCount.Add(OnChangeSlotCount);
                itemBag.onChangeItem.Add(OnChangeBag);
            }

            // Each bag change starts the grid again on page 1.
            currentPage     = 1;
            InitList();
        }

        /*********************** methods for Grid ***********************/

        public override void InitList()
        {
            // Clear first, so a null bag leaves an empty grid.
            ClearList(false);

            if (!itemBag)
                return;

            // For example, a bag with 20 slots and addSlotCount 2 gives a grid size of 22.
            SetupSize(itemBag.slotCount + addSlotCount);

            mItemList.Clear();
            BuildList();
            onBuildList.Invoke(this, mItemList);

            // Base setup runs after mItemList is filled, since cells read their items from it
            // through GetBagItem.
            base.InitList();

            // Shortcut slots are pointed at the current bag on every full rebuild.
            for (int i = 0; i < itemShortcutList.Count; ++i)
            {
                ItemShortcutSlot slot   = itemShortcutList[i];
                if (slot != null)
                    slot.Setup(itemBag);
            }
        }

        public UIItemBagItem FindBagItem<T>(Predicate<T> predicate) where T : Item
        {
            // Searches only the visible cells and returns the first whose item is a T and passes
            // the predicate; a null predicate accepts any T.
            for (int i = 0; i < mVisibleItems.Count; ++i)
            {
                UIItemBagItem   bagItem = mVisibleItems[i] as UIItemBagItem;
                if (!bagItem || !bagItem.item)   continue;

                T               item    = bagItem.item as T;
                if (!item)  continue;

                if (predicate == null || predicate(item)) return bagItem;
            }

            return null;
        }

        public virtual Item GetBagItem(int index)
        {
            // An index past the list returns null, as happens for the extra cells.
            return index < mItemList.Count ? mItemList[index] : null;
        }

        /*************** protected/private methods ***************/
        protected virtual void OnChangeSlotCount(ItemBag itemBag)
        {
            InitList();
        }

        protected virtual void OnChangeBag(ItemBag itemBag, int index, Item item)
        {
            // An item change keeps the grid size and only refreshes the contents.
            RebuildList();
        }

        public void RebuildList()
        {
            mItemList.Clear();
            BuildList();
            onBuildList.Invoke(this, mItemList);
            RefreshList();
        }

        public void RefreshList()
        {
            for (int i=0; i < mVisibleItems.Count; ++i)
            {
                UIItemBagItem   bagItem = mVisibleItems[i] as UIItemBagItem;
                bagItem.RefreshItem();
            }
        }

        protected virtual void BuildList()
        {
            if (!itemBag)
                return;

            for (int i = 0, slotCount = itemBag.slotCount; i < slotCount; ++i)
            {
                Item item  = itemBag.GetItem(i);
                if (skipEmpty && !item)     continue;

                if (isInList != null && !isInList(item))   continue;

                mItemList.Add(item);
            }
        }

        public virtual void OnClickItem(UIItemBagItem bagItem)
        {
            onClickItem.Invoke(bagItem);
        }
    }
}
