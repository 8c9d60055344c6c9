/*
 * Snapshots a hunting bag's item counts when the node is built, so a rollback can undo what a
 * simulation added. On rollback, items that were not in the snapshot are removed from the bag and
 * from the item manager, and snapshotted items get their original counts back. Commit keeps the
 * bag as it is.
 */
using UnityEngine;
using System.Collections.Generic;

using NorneFen;

namespace TORRILIO
{
	public class SimNodeHuntingBag : SimNode
	{
		private ItemBag mHuntingBag;
        private Dictionary<Item, int> mOriginCountDict = new Dictionary<Item, int>();
		private List<Item> mHuntingBagItems = new List<Item>();

		public SimNodeHuntingBag(SimNode parentNode, ItemBag huntingBag) : base(parentNode)
		{
			mHuntingBag = huntingBag;

			for (int i = 0; i < huntingBag.slotCount; ++i)
			{
				Item item = huntingBag.GetItem(i) as Item;
				if (item)
				{
					// Keyed by item instance, so a restore applies only to the same objects that
					// were present at construction.
					this.mOriginCountDict.Add(item, item.itemCount);
				}
			}
		}

		public SimCharacter simCharacter
		{
			get
			{
				for (SimNode node = this.parentNode; node != null; node = node.parentNode)
				{
					if (node is SimCharacter)
					{
						return node as SimCharacter;
					}
				}
				return null;
			}
		}

		protected override bool _Simulate(float time)
		{
			// SimCharacter ignores the results of its children, so this false does not stop the
			// simulation.
			return false;
		}

		protected override void _Clear()
		{
			mHuntingBag = null;
			this.mOriginCountDict.Clear();
			this.mHuntingBagItems.Clear();
		}

		protected override void _Commit()
		{
			base._Commit();
		}

		protected override void _Rollback()
		{
			base._Rollback();

			this.mHuntingBagItems.Clear();
			if (!this.mHuntingBag)
				return;

			// Items are collected first and then changed in a second loop, so removing items does
			// not disturb the slot iteration.
			for (int i = 0; i < this.mHuntingBag.slotCount; ++i)
			{
				Item item = this.mHuntingBag.GetItem(i) as Item;
				if (item)
				{
					this.mHuntingBagItems.Add(item);
				}
			}

			for (int i = 0; i < this.mHuntingBagItems.Count; ++i)
			{
				int originCount;
				if (!this.mOriginCountDict.TryGetValue(this.mHuntingBagItems[i], out originCount))
				{
					this.mHuntingBag.RemoveItem(this.mHuntingBagItems[i]);
					ItemManager.instance.RemoveInstance(this.mHuntingBagItems[i]);
				}
				else
				{
					this.mHuntingBagItems[i].itemCount = originCount;
				}
			}
		}
	}
}
