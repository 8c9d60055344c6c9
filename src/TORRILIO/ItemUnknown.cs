/*
 * An unidentified item that stands in for a single drop entry and, when identified, is replaced in
 * its bag by what that entry produces. IdentifyItem asks targetDrop to create items into a static
 * scratch list, removes this item from the bag, then adds the first created item, which may merge
 * into an existing stack. Only after that succeeds is this item trashed with Identified status. If
 * removal fails, the first created instance is removed from the manager; if adding fails, every
 * created instance is removed and this item is put back into the bag.
 */
using UnityEngine;
using System.Collections.Generic;

using NorneFen.Network;
using NorneFen;
using NorneFen.UI;
using NorneFen.FX;

namespace TORRILIO
{
	public class ItemUnknown : Item
	{
		public ItemDrop targetDrop;

		List<ItemDrop> mItemDropList = new List<ItemDrop>();

		public ItemUnknown() {}

		public override bool isUnknown
		{
			// Reports unknown only while registered with the item manager, and the empty setter
			// ignores writes, so callers cannot clear the flag on this type.
			get { return addedToManager; }
			set {}
		}

		public override List<ItemDrop> itemDropList
		{
			get 
			{
				// Returns null without a target; otherwise a one-element list that is reused on
				// every call, so a caller holding it will see it rewritten.
				if (!targetDrop)
					return null;

				mItemDropList.Clear();
				mItemDropList.Add(targetDrop);
				return mItemDropList;
			}
		}

		/// <summary>
		/// Shared by every instance and cleared at the start of each IdentifyItem, so its contents
		/// are only valid within one call.
		/// </summary>
		static List<Item> mTargetItems = new List<Item>();

		public override bool IdentifyItem(out Item newItem)
		{
			newItem = this;

			if (!targetDrop)
			{
				LogMon.LogError("ItemUnknown.IdentifyItem() error : Item(" + debugInfo + ").targetDrop is null !!!", this);
				return false;
			}

			ItemBag itemBag = this.itemBag;
			if (!itemBag)
				return false;

			// Item.RemoveFromParent()를 할 때 UnknownItem이 없어질 경우 Identify Item이 삭제되버리는 현상이 발생해서 AddDropItems()를 RemoveItem() 이전에 먼저 호출해야 됨.
			// 기존 SafeDrop 항목 이 true일 경우 ReplaceItem이 되어서 안심하고 제거해줬는데, 디비 데이터가 찌그러지면서 false가 되어서 제거를 못했던 문제가 발생함.
			mTargetItems.Clear();
			targetDrop.AddDropItems(mTargetItems);
			if (mTargetItems.Count == 0)
			{
				LogMon.LogError("ItemUnknown.IdentifyItem() error : Item(" + debugInfo + ").ItemDrop.AddDropItems() failed !!!", this);
				return false;
			}

			Character owner = this.owner;

			// Unknown 아이템 제거. 
			if (!itemBag.RemoveItem(this))
			{
				LogMon.LogError("ItemUnknown.IdentifyItem() error : Item(" + debugInfo + ").ItemDrop.AddDropItems() failed !!!", this);
				// The first created instance is dropped from the manager so the unadded result is
				// not left registered, and this item stays in the bag.
				ItemManager.instance.RemoveInstance(mTargetItems[0]);
				mTargetItems.Clear();
				return false;
			}

			// An entry flagged dropAsUnknown yields a result that is itself still unidentified.
			if (mTargetItems[0].dropAsUnknown)
				mTargetItems[0].isUnknown = true;

			// Captured before AddItem, which may merge the result into another stack, so the Trash
			// log below still names the created item.
			string targetInfo = mTargetItems[0].debugInfo;

			if (owner && owner.useSystemLog)
				owner.AddSystemLog(NetworkSystemLogLevel.Information, "IdentifyItem.Target").AddLogValues(mTargetItems[0], "Item").AddLogValues(this, "Item.Unknown");
			else if (mTargetItems[0].useSystemLog)
				mTargetItems[0].AddSystemLog(NetworkSystemLogLevel.Information, "IdentifyItem.Target", string.Empty, "Source", debugInfo);

			Item stackedItem = null;

			// The callback records the existing stack the new item merged into, if any.
			if (!itemBag.AddItem(mTargetItems[0], true, (stacked, oldCount, newCount) => { stackedItem = stacked as Item; }, "IdentifyItem"))
			{
				LogMon.LogError("ItemUnknown.IdentifyItem() error : Item(" + debugInfo + ").ItemDrop.AddDropItems() failed !!!", this);

				for (int i = 0; i < mTargetItems.Count; i++)
					ItemManager.instance.RemoveInstance(mTargetItems[i]);

				mTargetItems.Clear();
				// Puts the unknown item back so a failed identification does not lose it.
				itemBag.AddItem(this);
				return false;
			}

			newItem = mTargetItems[0];

			UIDlgRewardItem.Play(newItem, newItem.itemCount, "RewardItem", null, true);
			Trash(itemBag.owner, ItemStatus.Identified, NetworkSystemLogLevel.Information, "IdentifyItem.Source", string.Empty, "Target", targetInfo);

			// When the result merged, the caller receives the stack it joined; if that item's
			// status is not Normal, the caller gets null while the call still reports success.
			if (stackedItem)
				newItem = stackedItem;

			if (newItem.itemStatus != ItemStatus.Normal)
				newItem = null;

			return true;
		}
	}
}
