/*
 * A box item that creates other items when opened. Its drop list combines unconditional drops with
 * drop groups that apply only inside an enchant-level range. `OpenBox` first checks the bag, the
 * count and an estimate of the slots needed. It then rolls the drops once per opened box, merges
 * the results and checks the real slot need and whether each item can be added. Any failure in
 * those checks destroys the created instances, clears the list and returns false. Success adds the
 * items to the bag, writes logs and reduces this box's count.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using Math = System.Math;
using uint64_t = System.UInt64;
using Convert = System.Convert;
using Newtonsoft.Json;

namespace TORRILIO
{
	public class ItemDropBox : Item 
	{
		[JsonProperty]
		public	bool											showUnknown					= true;
		public	List<ItemDrop>									itemDrops					= new List<ItemDrop>();
		public	List<EnchantDrops>								enchantDrops				= new List<EnchantDrops>();
		private List<ItemDrop>									mItemDropList				= new List<ItemDrop>();

		public ItemDropBox()
		{ }


		/// <summary>
		/// Shows the unknown overlay only when `showUnknown` is set and the item manager exists.
		/// </summary>
		public override Sprite							overlayIcon 				{	get {	return showUnknown && ItemManager.instance ? ItemManager.instance.unknownOverlay : null;	}}
		/// <summary>
		/// Rebuilds one shared buffer on every read. Callers get the same list object each time, so
		/// a later read overwrites an earlier result. Null entries are skipped, and an empty result
		/// is returned as null rather than an empty list.
		/// </summary>
		public override List<ItemDrop>					itemDropList				{	get	{
			mItemDropList.Clear();
			foreach (ItemDrop itemDrop in itemDrops)
			{
				if (itemDrop)	mItemDropList.Add(itemDrop);
			}
			foreach (EnchantDrops enchantDrop in enchantDrops)
			{
				if (!enchantDrop.IsProperEnchantLevel(enchantLevel))
					continue;

				foreach (ItemDrop itemDrop in enchantDrop.itemDrops)
				{
					if (itemDrop)	mItemDropList.Add(itemDrop);
				}
			}
			return mItemDropList.Count == 0 ? null : mItemDropList;
		}}
		
		/// <summary>
		/// Sums each drop's own slot estimate for the given count. A box with no drops needs 0
		/// slots.
		/// </summary>
		public int GetMaxItemBagSlot(int count, bool isInventory)
		{
			int	maxSlotCount		= 0;
			List<ItemDrop>	drops	= itemDropList;
			if (drops == null)
				return maxSlotCount;
			foreach (ItemDrop item in drops)
				maxSlotCount += item.GetMaxItemBagSlot(count, isInventory);
			return maxSlotCount;
		}
		public bool OpenBox(int count, ItemBag itemBag, List<Item> resultItems)
		{
			if (!itemBag)
			{
				LogMon.LogError("ItemDropBox.OpenBox() error : ItemDropBox (" + debugInfo + "), itemBag is null !!!", this);
				return false;
			}

			// The inventory flag is true only when the bag belongs to an owner and is that owner's
			// inventory.
			bool				isInventory			= itemBag.owner && itemBag == itemBag.owner.itemInventory;

			if (count > itemCount)
			{
				LogMon.LogError("ItemDropBox.OpenBox() error : ItemDropBox (" + debugInfo + "), count (" + count.ToString() + ") can't bigger than itemCount(" + itemCount.ToString() + ") !!!", this);
				return false;
			}

			// This pre-roll estimate rejects the open before anything is created.
			int					maxSlotCount		= GetMaxItemBagSlot(count, isInventory);
			LogMon.Log("ItemDropBox.OpenBox() : MaxSlotCount (" + maxSlotCount.ToString() + ")");
			if (itemBag.emptySlots < maxSlotCount)
			{
				UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
				return false;
			}

			// Each opened box rolls every drop once, so opening 3 boxes adds three rounds of
			// results to `resultItems`.
			for (int i = 0; i < count; ++i)
			{
				List<ItemDrop>	drops				= itemDropList;
				if (drops == null)
					break;
				foreach (ItemDrop item in drops)
					item.AddDropItems(resultItems);
			}

			if (resultItems.Count == 0)
			{
				LogMon.LogError("ItemDropBox.OpenBox() error : ItemDropBox (" + debugInfo + "), DropBox item count is zero !!!", this);
				return false;
			}

			// Merges matching results into stacks before slots are counted. The callback ignores
			// the merged counts.
			Item.MergeItems(resultItems, (Item item, int resultCount) => { });

			int					maxResultSlotCount	= 0;
			foreach (Item item in resultItems)
			{
				// A `maxStackCount` of 0 means the item takes one slot. Otherwise the stack is
				// rounded up, so 25 items that stack to 10 need 3 slots.
				if (item.maxStackCount == 0)
						++maxResultSlotCount;
					else	maxResultSlotCount += Mathf.CeilToInt(item.itemCount / (float)item.maxStackCount);
			}

			if (itemBag.emptySlots < maxResultSlotCount)
			{
				UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
				LogMon.LogError("ItemDropBox.OpenBox() error : ItemDropBox (" + debugInfo + "), emptySlots (" + itemBag.emptySlots.ToString() + "), maxSlotCount (" + maxSlotCount.ToString() + ") < maxResultSlotCount (" + maxResultSlotCount.ToString() + ") !!!", this);

				// Created instances are removed from the item manager before the list is cleared,
				// so the failed roll leaves no live items behind.
				for (int i = 0; i < resultItems.Count; ++i)
					ItemManager.instance.RemoveInstance(resultItems[i]);

				resultItems.Clear();
				return false;
			}

			bool				isAddable			= true;
			// Every item is checked before any is added, so a single rejection leaves the bag
			// untouched.
			for (int i = 0; i < resultItems.Count; ++i)
			{
				if (!itemBag.CanAddItem(resultItems[i]))
				{
					LogMon.LogWarning("ItemDropBox.OpenBox() warning : ItemBag.CanAddItem() failed, ItemDropBox (" + debugInfo + "), ItemBag (" + itemBag.debugInfo + "), Item (" + resultItems[i].debugInfo + ") !!!", this);
					isAddable			= false;
					break;
				}
			}

			if (!isAddable)
			{
				for (int i = 0; i < resultItems.Count; ++i)
					ItemManager.instance.RemoveInstance(resultItems[i]);

				resultItems.Clear();
				return false;
			}

			// The reward dialog receives the full list before the items are added to the bag.
			UIDlgRewardItem.Play(resultItems);

			for (int i = 0; i < resultItems.Count; ++i)
			{
				// Logging goes to the owner when it uses system logs, and otherwise to the new
				// item itself.
				if (itemBag.owner && itemBag.owner.useSystemLog)
					itemBag.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ItemDropBox.NewItem")
							.AddLogValues(resultItems[i], "Item");
				else if (resultItems[i].useSystemLog)
					resultItems[i].AddSystemLog(NetworkSystemLogLevel.Information, "ItemDropBox.NewItem",
							string.Empty, new string[2] { "Source", debugInfo });

				if (resultItems[i].dropAsUnknown)
					resultItems[i].isUnknown			= true;
				if (!itemBag.AddItem(resultItems[i]))
				{
					LogMon.LogError(string.Format("ItemDropBox.OpenBox() error : ItemBag.AddItem() failed, ItemBag({0}), Item({1}) !!!", itemBag.debugInfo, resultItems[i].debugInfo));
					ItemManager.instance.RemoveInstance(resultItems[i]);
					// Moving the index back by one keeps it on the element that shifts into the
					// removed slot.
					resultItems.RemoveAt(i--);
				}
			}
			
			if (itemBag.owner && itemBag.owner.useSystemLog)
				itemBag.owner.AddSystemLog(NetworkSystemLogLevel.Information, "ItemDropBox.Opened",
						string.Empty, new string[2] { NETWORK_FLAG_COUNT, count.ToString() })
						.AddLogValues(this, "Item");
			else if (useSystemLog)
				this.AddSystemLog(NetworkSystemLogLevel.Information, "ItemDropBox.Opened",
						string.Empty, new string[2] { NETWORK_FLAG_COUNT, count.ToString() });

			// The box is marked opened only when this open uses up the whole stack, for example 3
			// boxes opened from a stack of 3. The count is then reduced, to 0 in that example.
			if (itemCount <= count)
				itemStatus	= ItemStatus.Opened;

			itemCount		-= count;
			return true;
		}

		[Serializable]
		public class EnchantDrops
		{
			public	Vector2											enchantLevels		= new Vector2();
			public	List<ItemDrop>									itemDrops			= new List<ItemDrop>();

			public bool IsProperEnchantLevel(int enchantLevel)
			{
				// Both ends are inclusive and truncated to int. A range of (3, 5) accepts enchant
				// levels 3, 4 and 5.
				return enchantLevel >= (int)enchantLevels.x && enchantLevel <= (int)enchantLevels.y;
			}
		}
	}
}
