/*
 * Row of a UIItemBag that reads its selection state from the parent grid and pushes it to bindings
 * and to its inner item view. Its paged index also decides whether the row shows a slot or is the
 * expand slot.
 */
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    [AddComponentMenu("TORRILIO/UIItemBagItem")]
    public class UIItemBagItem : NorneFen.GDK.UIItemBagItem
    {
        [DataObservable]
        new public Item item
        {
            get
            {
                return base.item as Item;
            }
        }

        public UIItemBag uiItemBag
        {
            get
            {
                return mGrid as UIItemBag;
            }
        }

        [DataObservable]
        public bool isSelected
        {
            get
            {
                // Outside a UIItemBag a row is never selected.
                return uiItemBag ? item && uiItemBag.IsSelectedItem(item) : false;
            }
        }

        [DataObservable]
        public bool isExpandable
        {
            get
            {
                // The expand slot sits just past the list, so with an itemListSize of 20 the row
                // at index 20 is it; outside a UIItemBag every row counts as expandable.
                return !uiItemBag || pagedIndex == uiItemBag.itemListSize;
            }
        }

        [DataObservable]
        public bool showSlot
        {
            get
            {
                // Rows at or past the bag size show no slot.
                return !uiItemBag || pagedIndex < uiItemBag.size;
            }
        }

        protected override void InitItem()
        {
            base.InitItem();
        }

        public void UpdateSelected()
        {
            this.UpdateData("isSelected", isSelected);
            if(uiItem)
            {
                // Keeps the inner item view's selection in step with the grid.
                uiItem.isSelected = isSelected;
            }
        }
    }
}
