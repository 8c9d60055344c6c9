/*
 * One slot view in the incubator list, holding its index, pet item and owner, and driving a UIItem
 * made from a template under uiItemParent. AddSlot uses this component as a template: it clones it
 * through the object cache, activates the clone and calls Setup on it. Setup stores the values,
 * creates the UIItem if needed, registers the click handler, assigns the item and then pushes data
 * to observers.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen.UI;
using NorneFen;

namespace TORRILIO
{
    public class UIIncubatorSlot : NorneFen.DataContainer
    {
        public int slotIndex;
        public ItemPet itemPet;
        public Character owner;

        public string uiItemTemplate = "Item.Common";
        public Transform uiItemParent;
        UIItem mUiItem;

        /// <summary>
        /// Example: with maxIncubatorSlots 3, index 3 is expandable, index 4 and up are locked, and
        /// indices 0 to 2 are neither. With no owner, both flags are true.
        /// </summary>
        [DataObservable]
        public bool expandable
        {
            get { return !owner || (owner.maxIncubatorSlots == slotIndex); }
        }

        [DataObservable]
        public bool locked
        {
            get { return !owner || ((owner.maxIncubatorSlots) < slotIndex); }
        }

        protected virtual void OnDestroy()
        {
            if (mUiItem)
            {
                // The handler is removed before the reference is dropped, so the UIItem stops
                // calling back into this slot.
                mUiItem.onClickTemplate.Remove(OnClickItem);
                mUiItem = null;
            }
        }

        protected virtual void OnReturnToCache()
        {
            if (mUiItem)
            {
                mUiItem.onClickTemplate.Remove(OnClickItem);
                // When the slot goes back to the cache, its UIItem is destroyed too, so the next
                // Setup of the reused slot creates a fresh one.
                UIManager.Destroy(mUiItem.gameObject);
                mUiItem = null;
            }
        }

        public UIIncubatorSlot AddSlot(int index, ItemPet item, Character character)
        {
            var slot = ObjectCacheManager.instance.InstantiateComponent<UIIncubatorSlot>(this, null, true);
            slot.gameObject.SetActive(true);
            slot.Setup(index, item, character);

            return slot;
        }

        public void Setup(int index, ItemPet item, Character character)
        {
            this.slotIndex = index;
            this.itemPet = item;
            this.owner = character;

            // The UIItem is created only when the slot has none, and later Setup calls reuse it.
            if (!mUiItem)
                mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemTemplate, uiItemParent);

            if (mUiItem)
            {
                mUiItem.onClickTemplate.Add(OnClickItem);
                mUiItem.item = item;
            }

            // This runs last, so observers of expandable and locked read the new index and owner.
            this.UpdateData();
        }

        protected virtual void OnClickItem(NorneFen.UI.UITemplateRef template)
        {
            if (itemPet)
            {
            }
        }
    }
}
