/*
 * Scene component that wraps one serialized ItemShortcut and forwards every shortcut call to it,
 * keeping the shortcut's back-reference and bag registration in step with its own lifetime: Awake
 * sets the back-reference, Start registers a serialized bag and OnDestroy unregisters. Using it
 * looks up bag items of the template and raises static events when the slot is empty or no item is
 * found. Otherwise it uses the first found item, or opens a confirmation dialog whose Yes button
 * repeats the use without confirmation.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.UI;

namespace NorneFen.GDK
{
	public class ItemShortcutSlot : DataContainer, IShortcutItem, IDataContainer
	{
		#region Properties

		public string shortcutType { get { return "ItemShortcutSlot"; } }
		public System.Guid shortcutId { get { return itemShortcut.shortcutId; } }
		public Sprite shortcutIcon { get { return itemShortcut.shortcutIcon; } }
		public string shortcutCount { get { return itemShortcut.shortcutCount; } }
		public IShortcutItem finalShortcut { get { return itemShortcut.finalShortcut; } }
        public List<ShortcutInfo> shortcutInfoList { get { return itemShortcut.shortcutInfoList; } }
		
		#endregion

		#region Shortcut

		public void _AddShortcut(ShortcutInfo info)
		{
			itemShortcut._AddShortcut(info);
		}

		public void _RemoveShortcut(ShortcutInfo info)
		{
			itemShortcut._RemoveShortcut(info);
		}

		public void _ClearShortcults()
		{
			itemShortcut._ClearShortcults();
		}

		public void OnClick(ShortcutInfo info)
		{
			itemShortcut.OnClick(info);
		}

		#endregion

		#region Attributes

		/// <summary>
		/// Static, so one listener receives these events from every slot instance.
		/// </summary>
		public static EventDelegates1<ItemShortcutSlot> onUseEmptyShortcut = new EventDelegates1<ItemShortcutSlot>();
		public static EventDelegates1<ItemShortcutSlot> onUseZeroCountShortcut = new EventDelegates1<ItemShortcutSlot>();
		
		[DataObservable]
		public ItemShortcut itemShortcut = new ItemShortcut();

		public bool needConfirm;

		[Localization]
		public string confirmTitle;
		[Localization]
		public string confirmMessage;
		[Localization]
		public string confirmNo;
		[Localization]
		public string confirmYes;

		/// <summary>
		/// Reused across calls so each use does not allocate a new list.
		/// </summary>
		private List<Item> mTempItemList = new List<Item>();
		
		#endregion
		
		#region ItemBag

		[DataObservable]
		public ItemBag itemBag
		{
			get { return itemShortcut.itemBag; }
			set
			{
				// Setup releases the old bag registration before the new bag is stored.
				if (itemShortcut.itemBag == value)
					return;
				
				Setup(value);
				this.UpdateData("itemBag", itemBag);
			}
		}

		public void Setup(ItemBag itemBag)
		{
			// Release before register, so the shortcut is not left registered with two bags.
			Release();

			itemShortcut.itemShortcutSlot = this;
			itemShortcut.itemBag = itemBag;

			if (itemBag)
				itemBag.AddShortcut(itemShortcut.templateGuid, itemShortcut);
		}

		public void Release()
		{
			if (itemShortcut.itemBag)
				itemShortcut.itemBag.RemoveShortcut(itemShortcut);
			
            itemShortcut.itemBag = null;
		}
		
		#endregion

		#region Use Item

		public void UseItem(bool playCoolTime)
		{
			UseItem(playCoolTime, false);
		}

		public void UseItem(bool playCoolTime, bool noConfirm)
		{
			if (!itemBag || !itemShortcut.item)
			{
				onUseEmptyShortcut.Invoke(this);
				return;
			}
			
			mTempItemList.Clear();
			itemBag.FindItems<Item>(itemShortcut.item.templateId, mTempItemList, null);
			// The last argument is 1 when the bag holds at least one item of the template and 0
			// otherwise; the scene name is empty when the owner, actor or scene is missing.
			if (itemShortcut.item && ManagerBase<Analytics.AnalyticsManager>.instance)
				ManagerBase<Analytics.AnalyticsManager>.instance.LogEvent("ItemShortcutSlot", itemShortcut.item.templateName, itemBag.owner && itemBag.owner.actor && itemBag.owner.actor.scene ? itemBag.owner.actor.scene._templateName : string.Empty, mTempItemList.Count > 0 ? 1 : 0);

			if (mTempItemList.Count == 0)
			{
				onUseZeroCountShortcut.Invoke(this);
				return;
			}
			
			// Only the first found item is used or confirmed; any others are left alone.
			if (!noConfirm && needConfirm)
				PlayConfirm(playCoolTime, mTempItemList[0]);
			else
				mTempItemList[0].UseItem(playCoolTime);

			mTempItemList.Clear();
		}

		#endregion

		#region MonoBehaviour

		protected virtual void Awake()
		{
			itemShortcut.itemShortcutSlot = this;
		}

		protected virtual void Start()
		{
			if (itemShortcut.itemBag)
				Setup(itemShortcut.itemBag);
		}

		protected virtual void OnDestroy()
		{
			Release();
		}

		#endregion
		
		#region Confirm

		protected virtual void PlayConfirm(bool playCoolTime, Item item)
		{
			// Kept in a field because the confirm callback receives only the dialog and an
			// argument.
			mPlayCoolTime = playCoolTime;
			var confirmDlg = DialogManager.instance.OpenCommonDialog();
			confirmDlg.title = LocalizationManager.instance.FormatLocalized(confirmTitle, item.displayName);
			confirmDlg.text = LocalizationManager.instance.FormatLocalized(confirmMessage, item.displayName);
			confirmDlg.AddLabelButton(confirmNo, true, null);
			confirmDlg.AddLabelButton(confirmYes, false, OnConfirmUse);
		}

		protected virtual void OnConfirmUse(DialogBase dlg, object arg)
		{
			dlg.CloseDialog();
			// noConfirm is true, so the bag is searched again but no second dialog opens.
			UseItem(mPlayCoolTime, true);
		}

		private bool mPlayCoolTime;

		#endregion
		
		#region Event

		public virtual void OnChangeItem() { }

		#endregion
	}
}
