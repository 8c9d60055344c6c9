/*
 * Default filter hooks an item bag can consult: adding is always allowed, while adding, setting,
 * counting and changing counts report not handled, leaving subclasses to override what they need.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	public abstract class ItemBagFilter : MonoBehaviour
	{
		public virtual bool CanAddItem(ItemBag itemBag, Item itemInstance, bool stack, bool addFullCount, ref int itemCount)
		{
			return true;
		}

		public virtual bool AddItem
		(
			ItemBag itemBag,
			Item itemInstance,
			bool stack,
			out bool success,
			System.Action<Item, int, int> onStacked,
			string logMessage
		)
		{
			success = false;
			return false;
		}

		public virtual bool SetItem(ItemBag itemBag, Item itemInstance, int index, out Item oldItem, out bool success)
		{
			oldItem = null;
			success = false;
			return false;
		}

		public virtual bool GetItemCount(ItemBag itemBag, System.Guid templateId, out int itemCount)
		{
			itemCount = 0;
			return false;
		}

		/// <summary>
		/// Needs a known current count; a signed change is allowed if the result stays at or above
		/// zero, e.g. 3 held with -5 gives false.
		/// </summary>
		public virtual bool CanChangeItemCount(ItemBag itemBag, System.Guid templateId, int itemCount)
		{
			if (!this.GetItemCount(itemBag, templateId, out int curItemCount))
			{
				return false;
			}
			return curItemCount + itemCount >= 0;
		}

		public virtual bool ChangeItemCount(ItemBag itemBag, System.Guid templateId, int itemCount)
		{
			return false;
		}
	}
}
