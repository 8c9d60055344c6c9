/*
 * Moves items between the character's bags and storage. The first pane shows the inventory or the
 * hunting bag, the second shows storage, and both list filters accept every item. A click in the
 * inventory adds the item to storage if it fits. A click in storage adds it to whichever bag the
 * first pane shows.
 */
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UIDlgItemStorage : UIDlgItemBag
	{
		protected override void Awake()
		{
			base.Awake();

			character = D.selfCharacter;

			itemBagType = ItemBagType.ItemInventory;
			itemBag2Type = ItemBagType.Storage;
		}
		
		public override void RefreshItemBag()
		{
			// Clears storage selections before the base refresh, including when the first pane
			// switches bags.
			uiItemBag2.ClearSelectedItem();
			
			base.RefreshItemBag();
		}

		protected override bool IsInList(NorneFen.GDK.Item item)
		{
			return true;
		}

		protected override bool IsInList2(NorneFen.GDK.Item item)
		{
			return true;
		}
		
		public override void OnClickItemInventory()
		{
			this.itemBagType = ItemBagType.ItemInventory;
			RefreshItemBag();
		}
		
		public override void OnClickHuntingBag()
		{
			this.itemBagType = ItemBagType.HuntingBag;
			RefreshItemBag();
		}
		
		protected override void OnClickItemBag1(NorneFen.GDK.UIItemBagItem bagItem)
		{
			Item item = bagItem.item as TORRILIO.Item;
			if (!item)
				return;

			// Clicks in the hunting bag pane do nothing; only inventory items go to storage.
			if (itemBagType == TORRILIO.ItemBagType.ItemInventory)
			{
				if (uiItemBag2.itemBag.CanAddItem(item))
				{
					// Add item to storage
					uiItemBag2.itemBag.AddItem(item, true, null, "ToStorage");
				}
			}
		}

		protected override void OnClickItemBag2(NorneFen.GDK.UIItemBagItem bagItem)
		{
			Item item = bagItem.item as TORRILIO.Item;
			if (!item)
				return;
			
			if (uiItemBag.itemBag.CanAddItem(item))
			{
				// Move item from storage back to the bag
				uiItemBag.itemBag.AddItem(item, true, null, "FromStorage");
			}
		}
	}
}
