/*
 * Grid cell for UIItemBag that shows the bag item at its paged index through a UIItem template.
 * InitItem reads the item from the owning grid, creates the template once when uiTemplateType is
 * set, and assigns the item to it; ReleaseItem unhooks and destroys the template. RefreshItem
 * reads the item again and assigns it only when it changed. Clicks on the cell or on its template
 * are forwarded to UIItemBag.OnClickItem.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NorneFen.UI;
using NorneFen.Grid;

namespace NorneFen.GDK
{
    //////////////////////////////////////// class UIItemBagItem ////////////////////////////////////////
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemBagItem")]
    public class UIItemBagItem : GridItem
    {
        private Item                            mItem;
        public Transform                        uiTemplateParent;
        private UIItem                          mUiItem;

                                                // instantiate UIItemTemplate or UIItemShortcut...
        public string                           uiTemplateType      = string.Empty;

        public UIItemBag                        uiItemBag           {get {return mGrid as UIItemBag;}}
        public ItemBag                          itemBag             {get {return uiItemBag ? uiItemBag.itemBag : null;}}

        /********************** IGridItem interface members **********************/
        [DataObservable] public Item            item                {get {return mItem;}}
        public UIItem                           uiItem              {get {return mUiItem;}}

        [DataObservable]
        public bool isOverSlot          {get {return !uiItemBag || pagedIndex >= uiItemBag.itemListSize;}}

        /************************ private/protected methods ***********************/
        protected override void InitItem()
        {
            // mItem is set before base.InitItem runs.
            mItem               = uiItemBag.GetBagItem(pagedIndex);

            base.InitItem();

            if (!uiTemplateParent)
                uiTemplateParent    = transform;

            // Cells at or beyond the grid size get no template.
            if (pagedIndex >= uiItemBag.size)
                return;

            if (!mUiItem && !string.IsNullOrEmpty(uiTemplateType))
            {
                mUiItem         = UIManager.instance.InstantiateUiTemplate<UIItem>(uiTemplateType, uiTemplateParent);
                if (!mUiItem)
                    LogMon.LogError("UIItemBagItem.InitItem() error : UIManager.InstantiateUiTemplate() failed (" + uiTemplateType + ") !!!");
                else
                {
                    // Keep the template visible even when the item is null, so empty slots still
                    // show it.
                    mUiItem.hideIfNull       = false;

                    mUiItem.onClickTemplate.Add(OnClickTemplate);
                }
            }

            if (mUiItem)
                mUiItem.item    = item;
        }

        protected override void ReleaseItem()
        {
            base.ReleaseItem();

            if (mUiItem)
            {
                mUiItem.onClickTemplate.Remove(OnClickTemplate);
                UIManager.Destroy(mUiItem.gameObject);
                mUiItem     = null;
            }
        }

        /***************** public methods ***************/

        public void RefreshItem()
        {
            Item    newItem     = uiItemBag.GetBagItem(pagedIndex);
            // Same item: only let the template refresh its counts and bindings, with no
            // reassignment.
            if (newItem == mItem)
            {
                if (mUiItem)
                    mUiItem.RefreshItem();
                return;
            }
            mItem   = newItem;
            // Publish the new item to this cell's bindings before passing it to the template.
            this.UpdateData();

            if (mUiItem)
                mUiItem.item    = newItem;
        }

        /********************* event handlers *******************/
        protected virtual void OnClickTemplate(UITemplateRef uiItem)
        {
            uiItemBag.OnClickItem(this);
        }

        protected override void OnClickItem(PointerEventData eventData)
        {
            base.OnClickItem(eventData);
            uiItemBag.OnClickItem(this);
        }
    }
}
