using System;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
	/// <summary>
	/// One of a character's automatic item uses (HP potion, MP potion, portal): the shortcut bar it
	/// takes its items from, in slot order, and the point rate at or below which one is used.
	/// </summary>
	[Serializable]
	public class AutoItemSlot : IDataContainer
	{
		public ShortcutSlots shortcutSlots;

		/// <summary>
		/// 0 to 1; 0 never uses an item.
		/// </summary>
		[DataObservable]
		public float rateToCheck;

		/// <summary>
		/// The first shortcut of the bar whose item is still held, or null.
		/// </summary>
		public ItemShortcutSlot currentItem
		{
			get
			{
				if (!shortcutSlots)
					return null;

				for (int i = 0, count = shortcutSlots.rows * shortcutSlots.columns; i < count; ++i)
				{
					var slot = shortcutSlots.GetItem(i) as ItemShortcutSlot;
					if (slot && slot.itemShortcut.itemCount > 0)
						return slot;
				}
				return null;
			}
		}

		/// <summary>
		/// The item the next use takes.
		/// </summary>
		public Item usingItem
		{
			get
			{
				var slot = currentItem;
				return slot ? slot.item : null;
			}
		}

		/// <summary>
		/// Items held for every shortcut of the bar.
		/// </summary>
		public int totalCount
		{
			get
			{
				if (!shortcutSlots)
					return 0;

				int total = 0;
				for (int i = 0, count = shortcutSlots.rows * shortcutSlots.columns; i < count; ++i)
				{
					var slot = shortcutSlots.GetItem(i) as ItemShortcutSlot;
					if (slot)
						total += slot.itemShortcut.itemCount;
				}
				return total;
			}
		}

		/// <summary>
		/// Uses the current item when the rate has dropped to rateToCheck; the item's cooldown
		/// keeps it from being used again at once.
		/// </summary>
		public bool Check(float rate)
		{
			if (rateToCheck <= 0f || rate > rateToCheck)
				return false;

			var slot = currentItem;
			if (!slot)
				return false;

			slot.UseItem(true, true);
			return true;
		}
	}
}
