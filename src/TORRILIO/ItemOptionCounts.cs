/*
 * Data for rolling how many random options an item of one grade gets, read by
 * ItemOptionManager.DiceOptionCount.
 */
using System;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class ItemOptionCount : ObjectSpawnDataBase
    {
        public int optionCount;
    }

    [Serializable]
    public class ItemOptionCounts : ObjectSpawnerGeneric_NM<ItemOptionCount>
    {
        public ItemGrade itemGrade;
    }
}
