using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    public abstract partial class ItemSpawnerGeneric<T>
    {
        /// <summary>
        /// Makes an item of each valid spawn data's template, with a count rolled in its
        /// itemCount range (x to y, both inclusive, at least one), and adds it to the list.
        /// </summary>
        public void SpawnItems<ITEM>(List<ITEM> spawnList, List<T> spawnDatas) where ITEM : Item
        {
            for (int i = 0; i < spawnDatas.Count; i++)
            {
                T spawnData = spawnDatas[i];
                if (spawnData == null || !spawnData.isValid)
                    continue;

                ITEM item = ItemManager.instance.CreateInstance(spawnData.item.templateId, System.Guid.NewGuid()) as ITEM;
                if (!item)
                    continue;

                int minCount = Mathf.Max(1, Mathf.RoundToInt(spawnData.itemCount.x));
                int maxCount = Mathf.Max(minCount, Mathf.RoundToInt(spawnData.itemCount.y));
                item.itemCount = Random.Range(minCount, maxCount + 1);
                OnSpawnItem(item, spawnData);
                spawnList.Add(item);
            }
        }

        /// <summary>
        /// Rolls count drops from the spawn data and makes their items.
        /// </summary>
        public void SpawnItemsFixedCount<ITEM>(List<ITEM> spawnList, int count, bool clear) where ITEM : Item
        {
            if (clear) spawnList.Clear();
            mSpawnItems.Clear();
            DiceCount(mSpawnItems, count, true);
            SpawnItems(spawnList, mSpawnItems);
            mSpawnItems.Clear();
        }
    }
}
