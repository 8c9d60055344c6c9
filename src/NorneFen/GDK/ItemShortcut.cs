/*
 * Links one item template, stored as a GUID string, to the shortcut slots that show it and to an
 * optional item bag that counts and supplies real items. Changing the template clears every
 * registered slot, re-registers with the bag and notifies data observers and the owning slot
 * component. A click uses the first bag item of that template with a nonzero count, or the
 * template item itself when there is no bag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	[Serializable]
	public class ItemShortcut : IShortcutItem, IDataContainer
	{
		#region Properties

		public string shortcutType { get { return "ItemShortcut"; } }
		public Guid shortcutId { get { return item ? item.shortcutId : Guid.Empty; } }
		public virtual IShortcutItem finalShortcut { get { return item ? item.finalShortcut : this; } }
		public Sprite shortcutIcon { get { return item ? item.iconSprite : null; } }
		/// <summary>
		/// "N0" formats with group separators and no decimals, so 1234 shows as "1,234" under an
		/// English culture.
		/// </summary>
		public string shortcutCount { get { return itemCount.ToString("N0"); } }

		public List<ShortcutInfo> shortcutInfoList { get { return mShortcutList; } }

		#endregion

		#region Attributes

		[TemplateAttribute(typeof(Item))]
		public string templateId;

		private Item mItem;

		public ItemShortcutSlot itemShortcutSlot;
		public ItemBag itemBag;

		public EventDelegates2<ItemShortcut, int> onChangeItemCount = new EventDelegates2<ItemShortcut, int>();

		private int mItemCount;

		private List<ShortcutInfo> mShortcutList = new List<ShortcutInfo>();

		#endregion
		
		#region Shortcut

		/// <summary>
		/// The bag is told on every call, but the info is kept once; List.Contains compares
		/// ShortcutInfo structs field by field.
		/// </summary>
		public void _AddShortcut(ShortcutInfo info)
		{
			if (itemBag && item)
				itemBag.AddShortcut(templateGuid, this);

			if (!mShortcutList.Contains(info))
				mShortcutList.Add(info);
		}

		public void _RemoveShortcut(ShortcutInfo info)
		{
			if (mShortcutList.Count == 0 && itemBag && item)
				itemBag.RemoveShortcut(this);

			mShortcutList.Remove(info);
		}

		public void _ClearShortcults()
		{
			if (itemBag && item)
				itemBag.RemoveShortcut(this);

			mShortcutList.Clear();
		}

		public void OnClick(ShortcutInfo info)
		{
			if (!item)
				return;
			
			if (!itemBag)
			{
				item.UseItem(true);
				return;
			}
			
			// The pooled list is cleared and returned on both exit paths below.
			var items = ObjectPoolManager.New<List<Item>>(int.MaxValue);
			items.Clear();

			itemBag.FindItems<Item>(item.templateId, items, null);
			for (var i = 0; i < items.Count; ++i)
			{
				var it = items[i];
				
				if (it.itemCount == 0)
					continue;
				
				it.UseItem(true);
				
				items.Clear();
				ObjectPoolManager.Return(items);
				
				return;
			}

			items.Clear();
			ObjectPoolManager.Return(items);
		}

		#endregion

		#region TemplateItem

		public Guid templateGuid
		{ 
			// An empty templateId means no template; a non-empty one is parsed as a GUID.
			get { return string.IsNullOrEmpty(templateId) ? Guid.Empty : new Guid(templateId); }
			set
			{
				// Clearing first detaches from the old template's bag entry before templateId
				// changes.
				if (templateGuid == value)
					return;
				
				_ClearShortcults();
				templateId = value == Guid.Empty ? string.Empty : value.ToString();
				RefreshItem();

				this.UpdateData("item", item);
				
				if (itemShortcutSlot)
					itemShortcutSlot.OnChangeItem();
			}
		}

		[DataObservable]
		public Item item
		{
			get
			{
				// Refetches whenever the cached item is missing or belongs to another template, so
				// a templateId change is picked up on the next read.
				if (!mItem || mItem.templateId != templateGuid)
					mItem = ItemManager.instance.GetTemplate(templateGuid);

				return mItem;
			}
		}
		
		public int itemCount
		{
			// Reports zero without an item or a bag, whatever mItemCount holds.
			get { return !item || !itemBag ? 0 : mItemCount; }
			set
			{
				if (mItemCount == value)
					return;
				
				var prev = mItemCount;
				mItemCount = value;
				this.UpdateData("shortcutCount", shortcutCount);

				if (itemShortcutSlot)
					itemShortcutSlot.UpdateData("shortcutCount", shortcutCount);

				// Listeners receive the previous count; the new one is read from itemCount.
				onChangeItemCount.Invoke(this, prev);
			}
		}
		
		public void RefreshItem()
		{
			_ClearShortcults();

			if (itemBag && templateGuid != Guid.Empty)
				itemBag.AddShortcut(templateGuid, this);
		}

		public void RefreshCount()
		{
			if (!item || !itemBag)
				return;

			itemCount = itemBag.GetItemCount<Item>(templateGuid);
			this.UpdateData("shortcutCount", shortcutCount);
			
			if (itemShortcutSlot)
				itemShortcutSlot.UpdateData("shortcutCount", shortcutCount);
		}

		#endregion
	}
}
