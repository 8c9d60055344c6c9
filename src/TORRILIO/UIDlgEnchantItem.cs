/*
 * Connects an item bag view to a UIEnchantItem panel. The bag's filter shows either enchantable
 * source items or ingredients, depending on itemBagType, and clicks place an item into the source,
 * scroll or option slot. Equipped items that pass the filter are inserted ahead of the bag's own
 * items. While the panel is enchanting, bag switches, slot clears and item clicks are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
public class UIDlgEnchantItem : DlgItemBag, IUIEnchantItemContainer
{
	public enum ItemBagType
	{
		/// <summary>
		/// Value 0 is the field default, so the bag starts on Source.
		/// </summary>
		Source	= 0,
		Ingredient,
	}

	private ItemBagType	mItemBagType;
	/// <summary>
	/// Tracks whether the current source item has maxEnchantCount above 0.
	/// </summary>
	private bool mEnchantOptions;

	[DataObservable]
	public ItemBagType itemBagType {
		set {
			if(mItemBagType == value)	return;

			mItemBagType = value;

			this.UpdateData("itemBagType", this.itemBagType);
		}
		get {
			return mItemBagType;
		}
	}

	[DataObservable]
	public bool enchantOptions {
		set {
			this.CheckUpdateData("enchantOptions", ref this.mEnchantOptions, value);
		}
		get {
			return this.mEnchantOptions;
		}
	}

	public UIEnchantItem	uiEnchantItem;

	public UIItemBag uiItemBag {
		get { return base.uiItemBag as UIItemBag; }
	}

	protected override void Awake()
	{
		base.Awake();
		if(this.uiItemBag) {
			// Routes the bag's filtering through IsInList below.
			this.uiItemBag.isInList = this.IsInList;
			this.uiItemBag.onClickItem.Add(OnClickInventory);
			this.uiItemBag.onBuildList.Add(OnBuildItemList);
		}

		this.uiEnchantItem.container = this;
		this.uiEnchantItem.onClickSlot.Add(OnClickSlot);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(this.uiItemBag) {
			this.uiItemBag.onClickItem.Remove(OnClickInventory);
			this.uiItemBag.onBuildList.Remove(OnBuildItemList);
		}

		this.uiEnchantItem.onClickSlot.Remove(OnClickSlot);
	}

	protected override void Start()
	{
		base.Start();

		if(!D.selfCharacter)	return;

		this.uiEnchantItem.Setup();

		this.RefreshItemBag();

		this.enchantOptions = this.uiEnchantItem.sourceItem && (this.uiEnchantItem.sourceItem.maxEnchantCount > 0);
	}

	public void RefreshItemBag()
	{
		if(!this.uiItemBag)	return;

		// Assigning a different bag rebuilds through the setter, while the same bag needs an
		// explicit RebuildList. Rates are refreshed either way.
		if(this.uiItemBag.itemBag != D.selfCharacter.itemInventory)
			this.uiItemBag.itemBag = D.selfCharacter.itemInventory;
		else
			this.uiItemBag.RebuildList();

		this.uiEnchantItem.RefreshRates();
	}

	private void OnClickSlot(UIEnchantItem uiEnchantItem, UITemplateRef slot)
	{
		if(uiEnchantItem.isEnchanting)	return;

		UIItem uiSlot = slot as UIItem;
		uiSlot.item = null;
	}

	protected virtual bool IsInList(NorneFen.GDK.Item _item)
	{
		Item item = _item as Item;
		
		if(!item)	return false;
		
		// Skill items never appear. The two modes call the panel's IsInList with either the source
		// flag or the ingredient flag set.
		if(item is ItemSkill)	return false;

		switch(this.itemBagType) {
		case ItemBagType.Source:
			return this.uiEnchantItem.IsInList(item, true, false);
		case ItemBagType.Ingredient:
			return this.uiEnchantItem.IsInList(item, false, true);
		}

		return false;
	}

	private void OnClickInventory(NorneFen.GDK.UIItemBagItem bagItem)
	{
		if(this.uiEnchantItem.isEnchanting)	return;

		Item item = bagItem.item as Item;
		
		if(!item)	return;

		ItemEnchantIngredient ingredient = item.ingredient;
		
		// Checked in order, so an enchantable or unfixable item goes to the source slot even if it
		// is also an ingredient. Other items are ignored.
		if(item.isEnchantableOrUnfixable) {
			this.uiEnchantItem.SetSourceItem(item);
			this.enchantOptions = item.maxEnchantCount > 0;
		} else if(ingredient && item.ingredientInfo.ingredientType == ItemIngredientType.Scroll) {
			this.uiEnchantItem.SetScrollItem(item);
		} else if(ingredient && item.ingredientInfo.ingredientType == ItemIngredientType.Optional) {
			this.uiEnchantItem.SetOptionItem(item);
		}
	}

	private void OnBuildItemList(NorneFen.GDK.UIItemBag itemBag, List<NorneFen.GDK.Item> itemList)
	{
		if(!D.selfCharacter)	return;

		// Walks every EquipSlot value and inserts each equipped item that passes the filter at the
		// front, in enum order. For example, two equipped items land at indices 0 and 1.
		int insertIndex = 0;
		for(int i=0; i<ObjectContainerEnum_M<NorneFen.GDK.Item, EquipSlot>.enumInfo.valueArray.Length; ++i) {
			EquipSlot slotType = (EquipSlot)ObjectContainerEnum_M<NorneFen.GDK.Item, EquipSlot>.enumInfo.valueArray.GetValue(i);
			Item item = D.selfCharacter.itemEquipments.GetItem(slotType) as Item;
			
			if(!item)	continue;

			if(this.IsInList(item) == false)	continue;
			
			itemList.Insert(insertIndex++, item);
		}
	}

	public void OnClickSourceBag()
	{
		if(this.uiEnchantItem.isEnchanting)	return;

		this.itemBagType = ItemBagType.Source;
		this.RefreshItemBag();
	}

	public void OnClickIngredientBag()
	{
		if(this.uiEnchantItem.isEnchanting)	return;

		this.itemBagType = ItemBagType.Ingredient;
		this.RefreshItemBag();
	}

	public void OnEnchant()
	{
		if(this.uiItemBag) {
			this.uiItemBag.RebuildList();
		}
	}
}
}
