/*
 * One cell of a UIItemExchange grid. On init it may create a UIItem template by type name, then
 * RefreshItem picks its recipe from the grid's itemExchangeData by paged index and shows that
 * recipe's target item. The selection state is worked out from the grid's selectedExchangeData and
 * copied to the template. Both template and cell clicks go to the grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NorneFen.Grid;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIItemExchangeItem")]
    public class UIItemExchangeItem : NorneFen.Grid.GridItem 
    {
        public string uiItemType;

        private UIItem mUiItem;

        protected ItemExchangeData mExchangeData;

        [DataObservable]
        public UIItem uiItem { get { return mUiItem; } }
        [DataObservable]
        public ItemExchangeData exchangeData { get { return mExchangeData; } }
        public UIItemExchange uiItemExchange { get { return mGrid as UIItemExchange; } }
        public ItemExchangeBase itemExchange { get { return uiItemExchange.itemExchange; } }

        bool mIsSelected = false;
        [DataObservable]
        public bool isSelected 
        {
            get { return mIsSelected; }
            set 
            { 
                this.CheckUpdateData<bool>("isSelected", ref mIsSelected, value);
                // Copied to the template on every set, even when the value did not change.
                if (mUiItem) mUiItem.isSelected = isSelected;
            }
        }

        protected override void InitItem()
        {
            base.InitItem();
            
            // Created once per cell lifetime. ReleaseItem destroys it, so the next InitItem
            // creates a fresh one.
            if (!mUiItem && !string.IsNullOrEmpty(uiItemType))
            {
                mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, transform);
                mUiItem.onClickTemplate.Add(OnClickTemplate);
            }
            RefreshItem();
        }
        
        public void RefreshSelected()
        {
            isSelected = IsSelected();
        }

        public bool IsSelected()
        {
            // A cell with no parent grid counts as selected. A cell without data never does.
            return uiItemExchange == null || (exchangeData != null && uiItemExchange.selectedExchangeData == exchangeData);
        }

        public void RefreshItem()
        {
            // A paged index past the end of the list leaves the cell with no data, and its
            // template item is cleared.
            mExchangeData = this.pagedIndex < uiItemExchange.itemExchangeData.Count ? uiItemExchange.itemExchangeData[this.pagedIndex] : null;
            this.UpdateData();
            if (mUiItem) 
            {
                mUiItem.item = (exchangeData == null || exchangeData.targetItem == null) ? null : exchangeData.targetItem.item;
            }
            RefreshSelected();
        }

        protected override void ReleaseItem()
        {
            base.ReleaseItem();
            if (mUiItem)
            {
                mUiItem.onClickTemplate.Remove(OnClickTemplate);
                UIManager.Destroy(mUiItem.gameObject);
                mUiItem = null;
            }
        }
 
        /// <summary>
        /// Template clicks and direct cell clicks reach the same grid handler.
        /// </summary>
        protected virtual void OnClickTemplate(UITemplateRef uiItem)
        {
            uiItemExchange.OnClickItem(this);
        }

        protected override void OnClickItem(PointerEventData eventData)
        {
            uiItemExchange.OnClickItem(this);
        }
    }
}
