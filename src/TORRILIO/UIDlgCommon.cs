/*
 * Generic dialog with two extra localized text lines and an optional item slot. Setting item
 * notifies observers of item and hasItem, then RefreshItem creates, reuses or destroys one UIItem
 * under itemParent. itemCount reads from that UIItem when present, otherwise from the item,
 * otherwise returns 0.
 */
using UnityEngine;
using NorneFen.UI;
using NorneFen;
using UnityEngine.UI;
using System;

namespace TORRILIO
{
	public class UIDlgCommon : DlgCommon
	{
		public string uiItemType = "Item.Common";

		[NonSerialized, DataObservableAttribute]
		public Currency currency = new Currency();

		public Text textContent2;
		public Text textContent3;
		public Transform itemParent;

		public string text2
		{
			get{return textContent2 ? textContent2.text : null; }
			set
			{
				if(!textContent2) return;
				textContent2.text = LocalizationManager.instance.Get(value);
				// A line is hidden whenever its localized text comes back empty.
				textContent2.gameObject.SetActive(!string.IsNullOrEmpty(textContent2.text));
			}
		}

		public string text3
		{
			get{ return textContent3 ? textContent3.text : null; }
			set
			{
				if(!textContent3) return;
				textContent3.text = LocalizationManager.instance.Get(value);
				textContent3.gameObject.SetActive(!string.IsNullOrEmpty(textContent3.text));
			}
		}

		private Item mItem;
		[DataObservableAttribute]
		public Item item
		{
			get{return mItem;}
			set
			{
				// Observers and RefreshItem run only when CheckUpdateData returns true.
				if(this.CheckUpdateData("item", ref mItem, value))
				{
					this.UpdateData("hasItem", hasItem);
					RefreshItem();
				}
			}
		}

		private UIItem mUiItem;
		public int itemCount
		{
			get{return mUiItem ? mUiItem.itemCount : (item ? item.itemCount : 0);}
			set
			{
				// Without a spawned UIItem the assigned count is dropped.
				if(mUiItem)
					mUiItem.itemCount = value;
			}

		}

		[DataObservableAttribute]
		public bool hasItem
		{
			get{ return item; }
		}

		bool mCheckCurrency;
		[DataObservableAttribute]
		public bool checkCurrency
		{
			get{ return mCheckCurrency;}
			set
			{
				this.CheckUpdateData("checkCurrency", ref mCheckCurrency, value);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			text2 = null;
			text3 = null;
		}

		public void RefreshItem()
		{
			// Without itemParent nothing is created or destroyed, so an existing mUiItem stays as
			// it was.
			if(!itemParent)
				return;

			if(!item)
			{
				if(mUiItem)
					UIManager.Destroy(mUiItem.gameObject);
				mUiItem = null;
				return;
			}

			if(!mUiItem)
			{
				// The slot is created once and then reused for later items; a failed instantiation
				// leaves mUiItem null and the item unshown.
				mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, itemParent);
				if(!mUiItem)
					return;
			}

			mUiItem.item = item;
		}
	}
}
