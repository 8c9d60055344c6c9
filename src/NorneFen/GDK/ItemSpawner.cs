/*
 * Item drop tables. ItemSpawnData ties an item template to a count range and counts as valid only
 * when the item exists and its use is valid. SpawnItems picks entries through DiceEach or
 * DiceCount according to diceType, then passes them to the inherited SpawnItems overload that
 * fills the output list. The scratch list mSpawnItems is cleared before and after each call, so it
 * holds nothing between calls.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace NorneFen.GDK
{
    //////////////////////////////////////// class ItemSpawnData ////////////////////////////////////////
    [Serializable]
    public class ItemSpawnData : ObjectSpawnDataBase
    {
        public Item item;

        [JsonProperty]
        public Guid itemId          {get {return item ? item.templateId : Guid.Empty;} set {if(ItemManager.instance) item = ItemManager.instance.GetTemplate(value);}}

        [JsonProperty]
        public Vector2 itemCount;

        public override bool isValid          {get {return item && item.itemUse.isValid;}}
    }

    //////////////////////////////////////// class ItemSpawnerGeneric ////////////////////////////////////////
    [AddComponentMenu("NorneFen/NorneFen.GDK.ItemSpawner")]
    public abstract partial class ItemSpawnerGeneric<T> : ObjectSpawnerGeneric_M<T> where T : ItemSpawnData, new()
    {
        [JsonProperty]
        public ItemDiceType diceType;

        [JsonProperty]
        public int minDrop              = 1;
        [JsonProperty]
        public int maxDrop              = 3;

        /***************** private members ****************/

        private List<T>     mSpawnItems = new List<T>();

        /***************** public methods ****************/

        public void SpawnItems<ITEM>(List<ITEM> spawnList, float maxRate = 1f, float rateScale = 1f, Func<T, float> onAdjustRate = null,
                                        bool clear = true) where ITEM : Item
        {

            // The same clear flag is also passed to DiceEach.
            if (clear) spawnList.Clear();
            mSpawnItems.Clear();

            switch (diceType)
            {
                case(ItemDiceType.Each):
                    DiceEach(mSpawnItems, maxRate, rateScale, onAdjustRate, clear);
                    break;
                case(ItemDiceType.FixedCount):
                    // Random.Range with ints excludes its upper bound, so the +1 makes maxDrop
                    // reachable: with the defaults of 1 and 3 the count is 1, 2 or 3.
                    DiceCount(mSpawnItems, UnityEngine.Random.Range(minDrop, maxDrop + 1), clear);
                    break;
                default:
                    // Any other dice type adds nothing; spawnList is still emptied when clear is
                    // true.
                    return;
            }

            SpawnItems<ITEM>(spawnList, mSpawnItems);
            mSpawnItems.Clear();
        }

        protected virtual void OnSpawnItem(Item item, T spawnData)
        {
        }
    }

    public class ItemSpawner : ItemSpawnerGeneric<ItemSpawnData>
    {
    }
}
