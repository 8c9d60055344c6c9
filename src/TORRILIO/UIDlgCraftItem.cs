/*
 * Drives a crafting dialog. The player picks a recipe from a UIItemExchange list, sees its result
 * and the items it needs, and starts the craft as an exchange in uiSlots. Start binds
 * itemExchangeSlots, falling back to the player's enchantScrollSlots. That setter hands the slots
 * to uiSlots and their itemExchange to the recipe list. Clicking a recipe sets itemExchangeData,
 * whose setter recomputes selectedItem, hasSelectedItem and craftPrice and rebuilds the target and
 * source item widgets. CraftItem adds a slot for that recipe and plays it. Closing the dialog
 * unbinds the slots and clears the widgets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Events;
using UnityEngine.UI;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
public class UIDlgCraftItem : DlgCommon
{
	private string mCraftsman;
	public UICraftItemSlots uiSlots;
	public UIItemExchange	uiItemExchange;
	
	/// <summary>
	/// Copied from itemExchangeSlots.itemExchange whenever non-null slots are bound.
	/// GetExchangeData reads it, so it must be set before that call.
	/// </summary>
	public ItemExchange itemExchange;
	
	public string targetItemType;
	public Transform targetItemParent;
	/// <summary>
	/// Created once in Start from the targetItemType template, hidden while no recipe is selected,
	/// and destroyed by ClearItems.
	/// </summary>
	private UIItem mTargetItem;

	/// <summary>
	/// Widgets owned by this dialog; every recipe change destroys all of them and builds new ones.
	/// </summary>
	List<UIItem> mSourceItems = new List<UIItem>();

	public string sourceItemType;

	public Transform sourceItemParent;

	private ItemExchangeSlots mItemExchangeSlots;
	/// <summary>
	/// Kept as one instance that is overwritten in place, so each change is published with an
	/// explicit UpdateData.
	/// </summary>
	[NonSerialized]
	[DataObservable]
	public Currency craftPrice = new Currency();
	
	private Item mSelectedItem;
	private bool mHasSelectedItem;

	private ItemExchangeData mItemExchangeData;

	/// <summary>
	/// Stays null until Start runs, so OnDestroy skips the unsubscribe for a dialog that never
	/// started.
	/// </summary>
	private ItemExchangeSlots mSubscribedSlots;

	[DataObservable]
	public string craftsman {
		set {
			this.CheckUpdateData("craftsman", ref this.mCraftsman, value);
		}
		get {
			return this.mCraftsman;
		}
	}

	[DataObservable]
	public ItemExchangeSlots itemExchangeSlots {
		set {
			if(this.mItemExchangeSlots == value)	return;

			this.mItemExchangeSlots = value;
			
			this.UpdateData("itemExchangeSlots", this.itemExchangeSlots);
			
			this.OnChangeItemExchangeSlots();
		}
		get {
			return this.mItemExchangeSlots;
		}
	}

	[DataObservable]
	public Item selectedItem {
		set {
			this.CheckUpdateData("selectedItem", ref this.mSelectedItem, value);

			// Derived through Item's bool conversion, so every selectedItem assignment also
			// refreshes hasSelectedItem.
			this.hasSelectedItem = (bool)this.selectedItem;
		}
		get {
			return this.mSelectedItem;
		}
	}

	[DataObservable]
	public bool hasSelectedItem {
		private set {
			this.CheckUpdateData("hasSelectedItem", ref this.mHasSelectedItem, value);
		}
		get {
			return this.mHasSelectedItem;
		}
	}

	[DataObservable]
	public ItemExchangeData itemExchangeData {
		set {
			// When CheckUpdateData reports no update, the list selection and the item widgets are
			// left as they are.
			if(!this.CheckUpdateData("itemExchangeData", ref this.mItemExchangeData, value))	return;

			if(this.uiItemExchange)
				this.uiItemExchange.selectedExchangeData = this.itemExchangeData;

			this.OnChangeItemExchangeData();
		}
		get {
			return this.mItemExchangeData;
		}
	}

	// Editor
	// ================================================================================== //

	[EditorButton("TestCraft")]
	public bool testCraft;

	public void TestCraft()
	{
		this.CraftItem(false);
	}
	// Implements
	// ================================================================================== //

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void Start()
	{
		base.Start();

		// Used only when no slots were assigned before Start; the assignment runs
		// OnChangeItemExchangeSlots.
		if(!this.itemExchangeSlots)
			this.itemExchangeSlots = D.selfCharacter.enchantScrollSlots;
		
		if(this.uiItemExchange)
			this.uiItemExchange.onClickItem.Add(this.OnClickItemExchange);
		
		this.uiSlots.onClickSlot.Add(this.OnClickExchangeSlot);
		// Subscribes on the slots the UI holds now; OnDestroy removes from those same slots.
		this.mSubscribedSlots = this.uiSlots.itemExchangeSlots;
		this.mSubscribedSlots.onCompleteExchange.Add(OnCompleteCraft);
		
		this.mTargetItem = UIManager.instance.InstantiateUiTemplate<UIItem>(this.targetItemType, this.targetItemParent);
		
		if(this.mTargetItem)
			this.mTargetItem.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(this.uiItemExchange)
			this.uiItemExchange.onClickItem.Remove(this.OnClickItemExchange);

		if(this.uiSlots) {
			this.uiSlots.onClickSlot.Remove(this.OnClickExchangeSlot);
		}

		if(this.mSubscribedSlots)
			this.mSubscribedSlots.onCompleteExchange.Remove(OnCompleteCraft);
	}

	protected override void OnCloseDialog()
	{
		base.OnCloseDialog();

		// Setting itemExchangeData to null inside ClearItems also resets craftPrice and
		// selectedItem and removes the source widgets.
		if(!this.isDestroying) {
			this.itemExchangeSlots = null;
			this.ClearItems();
		}
	}

	protected void ClearItems()
	{
		if(this.mTargetItem)
			UIManager.Destroy(this.mTargetItem.gameObject);

		this.mTargetItem = null;

		this.itemExchangeData = null;
	}

	protected virtual void OnClickItemExchange(UIItemExchangeItem exchangeItem)
	{
		itemExchangeData = exchangeItem.exchangeData as ItemExchangeData;
	}

	protected virtual void OnChangeItemExchangeSlots()
	{
		if(this.uiSlots)
			this.uiSlots.itemExchangeSlots = this.itemExchangeSlots;
		
		// With null slots, itemExchange keeps its previous value and the list is refreshed with
		// it.
		if(this.itemExchangeSlots)
			this.itemExchange = this.itemExchangeSlots.itemExchange;
		
		if(this.uiItemExchange) {
			this.uiItemExchange.itemExchange = itemExchange;
			
			this.uiItemExchange.RefreshExchange();
		}
	}

	protected virtual void OnChangeItemExchangeData()
	{
		this.selectedItem = this.itemExchangeData == null ? null : this.itemExchangeData.targetItem.item as Item;

		if(this.itemExchangeData != null)
			craftPrice.CopyFrom(this.itemExchangeData.price);
		else
			craftPrice.Reset();

		this.UpdateData("craftPrice", this.craftPrice);

		// 등록된 모든 Source 아이템을 제거.
		for(int i=0; i<mSourceItems.Count; ++i)
			UIManager.Destroy(mSourceItems[i].gameObject);

		mSourceItems.Clear();

		if (this.mTargetItem) {
			if(this.itemExchangeData == null)
				this.mTargetItem.gameObject.SetActive(false);
			else {
				this.mTargetItem.gameObject.SetActive(true);
				this.mTargetItem.item = this.itemExchangeData.targetItem.item as Item;
			}
		}

		// Built only when a template type, a parent and a recipe are all present: the upgrade item
		// first, then sourceItems, then consumeItems, skipping invalid references.
		if(this.sourceItemParent && !string.IsNullOrEmpty(this.sourceItemType) && this.itemExchangeData != null) {
			if(this.itemExchangeData.upgradeItem.isValid)
				AddSourceItem(this.itemExchangeData.upgradeItem);

			for (int i = 0; i < this.itemExchangeData.sourceItems.Count; ++i) {
				ItemReferer reference = this.itemExchangeData.sourceItems [i];
				
				if(reference.isValid == false)
					continue;
				
				AddSourceItem(reference);
			}
			
			for (int i = 0; i < this.itemExchangeData.consumeItems.Count; ++i) {
				ItemReferer reference = this.itemExchangeData.consumeItems [i];
				
				if(reference.isValid == false)
					continue;
				
				AddSourceItem(reference);
			}
		}
	}

	/// <summary>
	/// Returns without tracking anything if the template could not be created. Otherwise the widget
	/// shows the item and its needed count, bound to the player's inventory.
	/// </summary>
	void AddSourceItem(ItemReferer itemReferer)
	{
		UIItem uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(this.sourceItemType, this.sourceItemParent);
		
		if(!uiItem)	return;
		
		uiItem.gameObject.SetActive(true);
		uiItem.item = itemReferer.item as Item;
		uiItem.needCount = itemReferer.itemCount;
		uiItem.itemBag = D.selfCharacter.itemInventory;

		mSourceItems.Add(uiItem);
	}

	private void OnCompleteCraft(ItemExchangeSlotsBase exchangeSlots, ItemExchangeSlot slot)
	{
		UIManager.instance.AddPopupMessage("Popup/Message/CraftItem/CompleteCraft", -1.0f);
	}

	/// <summary>
	/// Scans itemExchange in order and returns the first recipe whose upgradeItem template matches
	/// item.templateId. Returns null for a null item or when nothing matches.
	/// </summary>
	public ItemExchangeData GetExchangeData(Item item)
	{
		if(!item)	return null;

		for(int i=0; i<this.itemExchange.exchangeCount; ++i) {
			ItemExchangeData exchangeData = this.itemExchange.GetExchange(i);
			
			if(exchangeData.upgradeItem.templateGuid == item.templateId)
				return exchangeData;
		}

		return null;
	}

	protected virtual void OnClickExchangeSlot(UIItemExchangeSlot _uiSlot)
	{
		UICraftItemSlot uiSlot = _uiSlot as UICraftItemSlot;
	}

	public void OnClickCraftItem()
	{
		this.CraftItem(true);
	}

	/// <summary>
	/// With checkCondition true, the player's inventory must satisfy IsExchangable and the price
	/// must be affordable. Any failure, or having no selected recipe, returns without feedback.
	/// </summary>
	public void CraftItem(bool checkCondition = true)
	{
		if(this.itemExchangeData == null) {
			return;
		}

		if(checkCondition) {
			if(this.itemExchangeData.IsExchangable(null, D.selfCharacter.itemInventory) == false)
			{
				return;
			}

			if(this.itemExchangeData.price.hasEnough == false) {
				return;
			}
		}

		// A null slot from AddExchangeSlot ends the craft with nothing changed.
		ItemExchangeSlot itemExchangeSlot = this.uiSlots.itemExchangeSlots.AddExchangeSlot(this.itemExchangeData, true);

		if(itemExchangeSlot == null)
			return;

		itemExchangeSlot.exchangePrice.CopyFrom(this.itemExchangeData.price);

		// On failure the newly added slot is removed again, so no unplayed slot stays in the list.
		if(itemExchangeSlot.PlayExchange(checkCondition, D.selfCharacter.itemInventory) == false) {
			this.uiSlots.itemExchangeSlots.RemoveExchangeSlot(itemExchangeSlot);

			LogMon.LogError("UIDlgCraftItem.OnClickCraftItem() error : ItemExchangeSlot.PlayExchange() failed !!!", this);
			return;
		}
	}
}
}
