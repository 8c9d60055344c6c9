/*
 * Finds an item's count entry by template id, searching the serialized list directly outside play
 * mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	public class ItemBagFilterCountGeneric<T> : ItemBagFilterCountBase
		where T : ItemBagFilterCountBase.Entry
	{
		public List<T> entryList = new List<T>();

		private Dictionary<Guid, T> mEntryDict;

		protected override Entry GetEntry(Item item)
		{
			if (!Application.isPlaying)
				return this.entryList.Find(x => x.HasItem(item.templateId));

			// In play mode the lookup table is built once on first use, so later edits to
			// entryList are not seen; Dictionary.Add throws if a template appears twice.
			if (this.mEntryDict == null)
			{
				this.mEntryDict = new Dictionary<Guid, T>();
				for (int i = 0; i < this.entryList.Count; ++i)
				{
					var entry = this.entryList[i];
					for (int j = 0; j < entry.itemList.Count; j++)
					{
						Item entryItem = entry.itemList[j];
						if (entryItem == null)
							continue;
						this.mEntryDict.Add(entryItem.templateId, entry);
					}
				}
			}

			if (!this.mEntryDict.TryGetValue(item.templateId, out T result))
			{
				return null;
			}
			return result;
		}
	}
}
