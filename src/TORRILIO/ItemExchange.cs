/*
 * Adds a price and an optional drop table to exchange entries, and opens an exchange object's
 * dialog when it is clicked. Clicking opens the upgrade or shop dialog, binds its bag view to the
 * local character's inventory and points the dialog at this exchange.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class ItemExchangeData : NorneFen.GDK.ItemExchangeData
    {
		/// <summary>
		/// When set, ItemExchangeSlot rolls its result item from this drop table instead of the
		/// base result item.
		/// </summary>
		public ItemDrop targetItemDrop;
		[DataObservable]
		public Currency price = new Currency();

		protected override void DecreaseItemCount(NorneFen.GDK.Item _item, int itemCount)
		{
			Item item = _item as Item;
			// An item whose whole count is used up is marked Consumed before the base reduces it,
			// e.g. count 3 with 3 requested.
			if (item.itemCount <= itemCount)
				item.itemStatus = ItemStatus.Consumed;

			base.DecreaseItemCount(item, itemCount);
		}
	}

	public class ItemExchange : ItemExchangeGeneric<ItemExchangeData>, IPointerClickHandler, IPointerDownHandler
	{
		[EditorButton("SourceToConsume", "", "", false, 0f, true, true)]
		public bool sourceToConsume;

		/// <summary>
		/// Editor action: moves each entry's sourceItems into consumeItems and empties sourceItems,
		/// logging every entry it changes.
		/// </summary>
		public void SourceToConsume()
		{
			bool isModified = false;
			foreach (TORRILIO.ItemExchangeData item_i in items)
			{
				if (item_i.sourceItems.Count == 0)
					continue;

                LogMon.Log("ItemExchange.SourceToConsume() : " + item_i.exchangeName);
	            
				foreach (ItemReferer sourceItem_j in item_i.sourceItems)
				{
					isModified = true;
					item_i.consumeItems.Add(sourceItem_j);
				}
				
				item_i.sourceItems.Clear();
			}
		}

		public virtual void OnPointerDown(PointerEventData eventData)
	    {
	        if (isActiveAndEnabled && EventSystem.current)
	            EventSystem.current.SetSelectedGameObject(gameObject, eventData);
	    }

	    public void OnPointerClick(PointerEventData eventData)
		{
			UIDlgItemExchange uiDlgItemExchange = DialogManager.instance.OpenDialog<UIDlgItemExchange>(isUpgrade ? "ItemUpgrade" : "Shop");
			if (uiDlgItemExchange.uiItemBag)
				uiDlgItemExchange.uiItemBag.itemBag = D.selfCharacter.itemInventory;

			uiDlgItemExchange.uiItemExchange.itemExchange = this;
		}
	}
}
