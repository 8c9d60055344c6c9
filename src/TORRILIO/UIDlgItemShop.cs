using System;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
/// <summary>
/// Shop dialog: the list of item templates a shop sells beside the character's item bag. A shop
/// is set up with SetupShop and can be narrowed to one item category. The latest opened instance
/// is reachable through instance.
/// </summary>
public class UIDlgItemShop : UIDlgItemBag
{
	public static UIDlgItemShop instance
	{
		get;
		private set;
	}

	public UIShopList uiShopList;

	private int mShopLevel;
	private ItemShop mShopType = ItemShop.None;
	private Func<Item, bool> mIsInShop;
	private string mItemCategory = string.Empty;

	[DataObservable]
	public ItemShop shopType
	{
		get { return mShopType; }
	}

	/// <summary>
	/// An empty category shows every category of the shop.
	/// </summary>
	[DataObservable]
	public string itemCategory
	{
		get { return mItemCategory; }
		set
		{
			if (value == null)
				value = string.Empty;

			if (this.CheckUpdateData("itemCategory", ref mItemCategory, value))
				RefreshShop();
		}
	}

	protected override void Awake()
	{
		instance = this;

		base.Awake();
	}

	protected override void OnCloseDialog()
	{
		base.OnCloseDialog();

		if (instance == this)
			instance = null;
	}

	/// <summary>
	/// Shows the items in the shop whose minimum shop level is at most shopLevel, of shopType (None
	/// for every shop) and accepted by isInShop when it is given.
	/// </summary>
	public void SetupShop(int shopLevel, ItemShop shopType, Func<Item, bool> isInShop)
	{
		mShopLevel = shopLevel;
		mShopType = shopType;
		mIsInShop = isInShop;

		this.UpdateData("shopType", this.shopType);

		RefreshShop();
	}

	public void RefreshShop()
	{
		if (!uiShopList)
			return;

		uiShopList.templateType = typeof(Item);
		// The templates keep the order of the item manager.
		uiShopList.SetupList<Item>(IsInShop, null);
	}

	protected virtual bool IsInShop(Item item)
	{
		if (!item || !item.itemUse.isValid || !item.itemUse.inShop)
			return false;

		if (mShopType != ItemShop.None && item.shopType != mShopType)
			return false;

		if (item.minShopLevel > mShopLevel)
			return false;

		if (!string.IsNullOrEmpty(mItemCategory) && item.itemCategory != mItemCategory)
			return false;

		if (mIsInShop != null && !mIsInShop(item))
			return false;

		return true;
	}
}
}
