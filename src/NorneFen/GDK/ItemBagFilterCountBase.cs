/*
 * Caps how many items of a group of templates a bag may hold: a subclass maps each item to an
 * Entry, whose limit is compared with the bag's summed count for every template in that entry
 * before an add is allowed or performed. Items with no entry pass CanAddItem and are left
 * unhandled by AddItem.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public abstract class ItemBagFilterCountBase : ItemBagFilter
	{
		[Serializable]
		public class Entry
		{
			[SerializeField]
			private int _maxItemCount = 0;

			[Template(typeof(Item))]
			public List<Item> itemList = new List<Item>();

			public virtual int maxItemCount
			{
				get { return this._maxItemCount; }
			}

			public bool HasItem(System.Guid templateId)
			{
				for (int i = 0; i < this.itemList.Count; ++i)
				{
					if (this.itemList[i] && this.itemList[i].templateId == templateId)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Sums the bag's count for every non-null template in the list, so all templates in
			/// one entry share a single limit.
			/// </summary>
			public int GetItemCount(ItemBag itemBag)
			{
				int result = 0;
				for (int i = 0; i < this.itemList.Count; ++i)
				{
					if (this.itemList[i])
						result += itemBag.GetItemCount<Item>(itemList[i].templateId);
				}
				return result;
			}

			private HashSet<Item> mItemSet;
		}

		protected abstract Entry GetEntry(Item item);

		public override bool CanAddItem(ItemBag itemBag, Item itemInstance, bool stack, bool fullCount, ref int itemCount)
		{
			var entry = this.GetEntry(itemInstance);
			if (entry == null)
			{
				return true;
			}
			int itemCountAtBag = entry.GetItemCount(itemBag);

			if (entry.maxItemCount <= itemCountAtBag)
			{
				return false;
			}

			// With fullCount the whole amount must fit: limit 10, 7 held and 5 offered gives 12 >
			// 10 and false; without it a partial fit is accepted.
			if (fullCount)
			{
				if (entry.maxItemCount < itemCountAtBag + itemCount)
					return false;
			}
			return true;
		}
        
        public override bool AddItem
        (
            ItemBag itemBag,
            Item itemInstance,
            bool stack,
            out bool success,
            Action<Item, int, int> onStacked,
            string logMessage
        )
        {
            success = false;
            var entry = this.GetEntry(itemInstance);
            if (entry == null)
            {
                return false;
            }
			int itemCountAtBag = entry.GetItemCount(itemBag);

			// Returning true with success false reports that the filter handled the call but the
			// bag is already at its limit.
			if (entry.maxItemCount <= itemCountAtBag)
            {
				success = false;
				return true;
            }
			
			if (entry.maxItemCount >= itemCountAtBag + itemInstance.itemCount)
			{
				success = itemBag.AddItemForce(itemInstance, stack, onStacked, logMessage);
			}
            else
            {
	            // Only the remaining room is split off, e.g. limit 10, 7 held and 5 offered splits
	            // off 10 - 7 = 3.
	            Item splitItem = itemInstance.SplitItem(entry.maxItemCount - itemCountAtBag);
				success = itemBag.AddItemForce(splitItem, stack, onStacked, logMessage);
				// 컨테이너에 담기지 못한 아이템 수량을 원본에 복구시킴
				if (splitItem.itemBag != itemBag && splitItem.itemCount > 0)
				{
					itemInstance.itemCount += splitItem.itemCount;
					splitItem.itemCount = 0;
				}
            }

            return true;
        }

	}
}
