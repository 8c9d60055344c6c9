/*
 * Lists the player's unidentified items and lets them be picked into uiItemList. Their gold
 * identify cost is totalled, and identifying clears isUnknown while charging each item. Picks are
 * mirrored in uiItemBag's selected items, and the bag filter reapplies that mirror on every
 * rebuild.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;


namespace TORRILIO
{
public class UIDlgIdentifyItem : UIDlgItemBag
{
	// Events
	// ================================================================================== //

	public UITemplateInstanceList uiItemList;

	[DataObservable]
	public Currency identifyPrice = new Currency();

	// Implementaion
	// ================================================================================== //

	protected override void Awake()
	{
		base.Awake();
		
		this.character = D.selfCharacter;
		
		this.itemBagType = ItemBagType.ItemInventory;
	}

	protected override void Start()
	{
		base.Start();

		if(this.uiItemList && this.character) {
			// Sized for inventory plus hunting bag; for example, 40 and 20 slots give 60.
			int slotCount = this.character.itemInventory ? this.character.itemInventory.slotCount : 0;

			if(this.character.huntingBag)
				slotCount += this.character.huntingBag.slotCount;

			this.uiItemList.SetupSize(slotCount);
			this.uiItemList.InitList();
		}
	}

	public override void RefreshItemBag()
	{
		base.RefreshItemBag();

		this.RefreshIdentifyPrices();
	}

	protected override bool IsInList(NorneFen.GDK.Item _item)
	{
		Item item = _item as Item;

		if(!item || item.isUnknown == false)
			return false;

		// Items with an invalid price stay listed but skip the selection sync below.
		if(!item.identifyPrice.isValid) {
			LogMon.LogError("UIDlgIdentifyItem.IsInList() error : Item ("+item.templateName+") has invalid identifyPrice !!!");
			return true;
		}

		if(this.uiItemList.instances.Contains(item))
			this.uiItemBag.AddSelectedItem(item);
		else
			this.uiItemBag.RemoveSelectedItem(item);

		return true;
	}

	protected override void OnClickItemBag1(NorneFen.GDK.UIItemBagItem bagItem)
	{
		Item item = bagItem.item as Item;
		
		if(!item)	return;

		bool addItem = false;
		// Toggles the pick: a listed item is removed and any other item is added.
		if(this.uiItemList.instances.Contains(item)) {
			this.uiItemList.RemoveInstance(item);
		} else {
			addItem = true;
			this.uiItemList.AddInstance(item);
		}

		if(addItem)
			this.uiItemBag.AddSelectedItem(item);
		else
			this.uiItemBag.RemoveSelectedItem(item);
		
		this.uiItemBag.RefreshSelectedItems();
		
		this.RefreshIdentifyPrices();
	}

	public void OnClickIdentify()
	{
		if(!D.selfCharacter)	return;

		// The total is checked once up front; each item is then charged separately.
		if(this.identifyPrice.hasEnough == false) {
			LogMon.Log("UIDlgIdentifyItem.OnClickIdentify() : can't identify Items (not enough currency) !!!");
			return;
		}

		// Loops over a copy because RemoveInstance changes the list. If a charge fails, that item
		// is marked unknown again and stays picked, and the loop stops. Items already processed
		// stay identified and charged.
		foreach(Item item in new List<ITemplateInstanceBase>(this.uiItemList.instances)) {
			// 미식별 아이템은 제거.
			item.isUnknown = false;

			// 식별 가격이 설정되어 있으면 확인.
			if(item.identifyPrice.isValid) {
				if(Currency.DecreaseCurrency(D.selfCharacter, item.identifyPrice, item.itemCount) == false) {
					item.isUnknown = true;

					LogMon.LogError("UIDlgIdentifyItem.OnClickIdentify() error : can't decrease price !!!");
					break;
				}
			}

			this.uiItemBag.RemoveSelectedItem(item);
			this.uiItemList.RemoveInstance(item);
		}

		this.uiItemBag.RefreshSelectedItems();

		this.uiItemBag.RebuildList();
	}

	public void OnClickSelectAll()
	{
		foreach(Item item in this.uiItemBag.itemBag.slots) {
			if(!item)	continue;
			
			// Unlike a manual click, items with an invalid price are not picked here.
			if(item.isUnknown && item.identifyPrice.isValid) {
				// An item already picked is added again.
				this.uiItemList.AddInstance(item);
				this.uiItemBag.AddSelectedItem(item);
			}
		}

		this.uiItemBag.RefreshSelectedItems();

		this.RefreshIdentifyPrices();
	}

	public void RefreshIdentifyPrices()
	{
		// Rebuilt from zero in gold. For example, prices of 50 with count 3 and 20 with count 1
		// give 170.
		this.identifyPrice.currencyType = CurrencyType.Gold;
		this.identifyPrice.currencyCount = 0;

		foreach(Item item in this.uiItemList.instances) {
			if(item.identifyPrice.isValid) {
				this.identifyPrice.currencyCount += item.identifyPrice.scaledCurrencyCount * item.itemCount;
			}
		}

		this.UpdateData("identifyPrice", this.identifyPrice);
	}
}
}
