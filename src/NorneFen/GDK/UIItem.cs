/*
 * UI template that shows an item, and optionally its count in a bag. The item may be a template,
 * marked by an empty instanceId, or an instance. The item setter puts the value into the inherited
 * template or instance slot. The resulting OnChangeInstance or OnChangeTemplate call runs
 * OnChangeItem, which registers itemShortcut with itemBag again under the item's template id.
 * Count changes on the shortcut drive the bag-related bindings: itemCountInBag adds
 * itemDeltaCountInBag to the shortcut count, and countPerNeed formats that against needCount. The
 * cache hooks manage the shortcut listener and detach the bag, so a reused object starts with no
 * bag, delta or need.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen.Grid;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItem")]
    public class UIItem : UITemplateRef
    {
        public bool             hideIfNull;

                                // In Case of instanceRef, need to find shortcut from ItemBag
        [NonSerialized]         public ItemShortcut itemShortcut    = new ItemShortcut();

        private ItemBag         mItemBag;
        /// <summary>
        /// -1 means no override: itemCount then falls back to the item's own count.
        /// </summary>
        private int             mItemCount          = -1;

        private int             mItemDeltaCountInBag;
        private int             mNeedCount;

        public Color            notEnoughColor      = Color.red;

        protected override void Awake()
        {
            base.Awake();

            itemShortcut.onChangeItemCount.Add(OnChangeItemShortCount);

        }


        /************ methods for MonoBehaviour *************/

        protected override void OnDestroy()
        {
            base.OnDestroy();


            itemShortcut.onChangeItemCount.Remove(OnChangeItemShortCount);
        }

        /*********************** virtual members *********************/
        protected override void InstantiateFromCache()
        {
            base.InstantiateFromCache();

            // Drop any count override left from a previous use.
            mItemCount  = -1;

            itemShortcut.onChangeItemCount.Add(OnChangeItemShortCount);
        }

        protected override void OnReturnToCache()
        {
            base.OnReturnToCache();

            itemShortcut.onChangeItemCount.Remove(OnChangeItemShortCount);

            // Clearing the bag through OnChangeItemBag also detaches the shortcut from the old
            // bag.
            ItemBag oldItemBag      = mItemBag;
            mItemBag                = null;
            OnChangeItemBag(oldItemBag);
            mItemCount              = -1;
            mItemDeltaCountInBag    = 0;
            mNeedCount              = 0;
        }

        protected virtual void OnChangeItemShortCount(ItemShortcut shortcut, int oldCount)
        {
            this.UpdateData("itemCountInBag",    itemCountInBag);
            this.UpdateData("countPerNeed",      countPerNeed);

            this.UpdateData("displayItemCount",  displayItemCount);
            this.UpdateData("itemCount",         itemCount);
        }

        /*************** interface methods *************/
        [DataObservable] public Item    item
        {
            get
            {
                // An instance takes precedence over a template.
                Item instanceRef = instance as Item;
                if (instanceRef)
                    return instanceRef;

                Item templateRef = template as Item;
                if (templateRef)
                    return templateRef;

                return null;
            }

            set
            {
                // Null clears both slots.
                if (!value)
                {
                    template    = value;
                    instance    = value;
                }
                else if (value.instanceId == Guid.Empty)
                {
                    // An item with no instanceId is a template, so it goes in the template slot
                    // and the instance slot is cleared.
                    instance    = null;
                    template    = value;
                }
                else
                {
                    template    = null;
                    instance    = value;
                }
            }
        }

        [DataObservable] public int     itemCount
        {
            get
            {
                if (!item) return 0;
                // For example, an item with count 5 shows 5 while mItemCount is -1, and shows 2
                // after itemCount is set to 2.
                return mItemCount < 0 ? item.itemCount : mItemCount;
            }

            set
            {
                if (this.CheckUpdateData("itemCount", ref mItemCount, value))
                    this.UpdateData("displayItemCount", displayItemCount);
            }
        }

        [DataObservable] public string  displayItemCount
        {
            // N0 formats with group separators and no decimals in the current culture, for example
            // 12345 becomes "12,345" under an English culture.
            get {return itemCount  >= 0 ? itemCount.ToString("N0") : (item && item.instanceId != Guid.Empty ? item.displayItemCount : string.Empty);}
        }

        public ItemBag  itemBag
        {
            get {return mItemBag;}

            set
            {
                if (mItemBag == value)
                    return;

                ItemBag oldItemBag  = itemBag;
                mItemBag            = value;
                // The shortcut moves to the new bag before the counts are published, so the
                // published counts come from the new bag.
                OnChangeItemBag(oldItemBag);

                this.UpdateData("itemCountInBag", itemCountInBag);
                this.UpdateData("countPerNeed", countPerNeed);
            }
        }

        public int      itemDeltaCountInBag
        {
            get {return mItemDeltaCountInBag;}

            set
            {
                if (mItemDeltaCountInBag == value)
                    return;

                mItemDeltaCountInBag = value;

                this.UpdateData("itemCountInBag", itemCountInBag);
                this.UpdateData("countPerNeed", countPerNeed);
            }
        }

        [DataObservable]
        public int      itemCountInBag        {get {return itemBag ? itemShortcut.itemCount + itemDeltaCountInBag : 0;}}

        [DataObservable]
        public int  needCount
        {
            get {return mNeedCount;}
            set
            {
                if (this.CheckUpdateData("needCount", ref mNeedCount, value))
                    this.UpdateData("countPerNeed", countPerNeed);
            }
        }

        [DataObservable]
        public string   countPerNeed
        {
            get
            {
                string countString  = string.Empty;

                int countInBag  = itemCountInBag;
                // With the default red: 3 in bag and 5 needed gives "<color=#FF0000>3</color>/5",
                // while 7 and 5 give "7/5".
                if (countInBag >= needCount)
                    countString   = countInBag.ToString("N0");
                else
                    countString   = "<color=#" + ColorUtility.ToHtmlStringRGB(notEnoughColor) + ">" + countInBag.ToString("N0") + "</color>";

                return countString + "/" + needCount.ToString("N0");
            }
        }

        /********************** protected/private methods ************************/
        protected virtual void OnChangeItem()
        {
            // Sets the template and instance slots again from the item, so only the matching slot
            // holds it.
            if (!item)
            {
                instance    = null;
                template    = null;
            }
            else if (item.instanceId == Guid.Empty)
            {
                instance    = null;
                template    = item;
            }
            else
            {
                instance    = item;
                template    = null;
            }

            // Remove the shortcut while it still carries the old template id, then add it back
            // under the new one.
            if (itemBag)
                itemBag.RemoveShortcut(itemShortcut);

            itemShortcut.templateGuid   = (item ? item.templateId : Guid.Empty);

            if (itemBag && item)
                itemBag.AddShortcut(item.templateId, itemShortcut);

            // Shows or hides this object to match whether an item is set, and calls SetActive only
            // when the state differs.
            if (hideIfNull && gameObject.activeSelf != item)
                gameObject.SetActive(item);
        }

        protected override void OnChangeInstance()
        {
            base.OnChangeInstance();

            this.UpdateData("item", item);
            OnChangeItem();
        }

        protected override void OnChangeTemplate()
        {
            base.OnChangeTemplate();

            this.UpdateData("item", item);
            OnChangeItem();
        }

        protected virtual void OnChangeItemBag(ItemBag oldItemBag)
        {
            // The shortcut points at the new bag before it is removed from the old one.
            itemShortcut.itemBag    = itemBag;
            if (oldItemBag)
                oldItemBag.RemoveShortcut(itemShortcut);
            if (itemBag && item)
                itemBag.AddShortcut(item.templateId, itemShortcut);
        }

        /*************** public methods ********************/
        public virtual void RefreshItem()
        {
            this.UpdateData("item", item);
            OnChangeItem();
        }
    }
}
