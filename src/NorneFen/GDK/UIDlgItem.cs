/*
 * Dialog that holds an item and a fallback count and publishes both to its data bindings.
 */
using UnityEngine;
using UnityEngine.UI;

using NorneFen.UI;

namespace NorneFen.GDK
{
    public class UIDlgItem : DlgCommon
    {
        private Item    mItem;
        private int     mItemCount;

        /**************** interface members *****************/
        [DataObservable]
        public Item item
        {
            get {return mItem;}

            set
            {
                if (mItem == value)
                    return;
                mItem = value;
                RefreshItem();
            }
        }

        [DataObservable]
        public int itemCount
        {
            // When an item is set, its own count wins and the stored mItemCount is ignored.
            get {return item != null ? item.itemCount : mItemCount;}

            set
            {
                if (mItemCount == value)
                    return;
                mItemCount = value;
                // The change check uses mItemCount, but the published value comes from the getter,
                // so with an item set the item's count is sent.
                this.UpdateData("itemCount", itemCount);
            }
        }

        /**************** protected methods *****************/
        protected virtual void RefreshItem()
        {
            // Re-publishes every binding; subclasses can override this to add more.
            this.UpdateData();
        }
    }
}
