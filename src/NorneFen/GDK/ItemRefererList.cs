using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace NorneFen.GDK
{
    /// <summary>
    /// A list of item references with one entry per template: adding a template already listed
    /// adds to its count.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class ItemRefererList
    {
        [AdvancedList("", true)]
        [JsonProperty]
        public List<ItemReferer> itemList = new List<ItemReferer>();

        public int Count
        {
            get { return itemList.Count; }
        }

        public ItemReferer this[int index]
        {
            get { return itemList[index]; }
        }

        public ItemRefererList()
        {
        }

        /// <summary>
        /// A negative count takes from the entry already listed.
        /// </summary>
        public void AddItem(Guid templateId, int itemCount)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].templateGuid == templateId)
                {
                    itemList[i].itemCount += itemCount;
                    return;
                }
            }

            itemList.Add(new ItemReferer(templateId, itemCount));
        }

        public void AddItems(ItemRefererList items)
        {
            // Merges by template id: counts for the same id add up, e.g. 2 plus 3 gives 5.
            for (int i = 0; i < items.itemList.Count; i++)
            {
                AddItem(items.itemList[i].templateGuid, items.itemList[i].itemCount);
            }
        }

        public void Clear()
        {
            itemList.Clear();
        }
    }
}
