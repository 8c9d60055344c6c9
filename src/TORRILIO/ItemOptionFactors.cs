/*
 * Data for rolling which stat factors an item's options use. Each entry names one Factor, and a
 * table applies only when IsProper finds both the item's grade and its option type in its lists;
 * ItemOptionManager takes the first matching table.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class ItemOptionFactor : ObjectSpawnDataBase
    {
        public Factor optionFactor;
    }

    [Serializable]
    public class ItemOptionFactors : ObjectSpawnerGeneric_NM<ItemOptionFactor>
    {
        public List<ItemGrade> itemGrades = new List<ItemGrade>();

        public List<string> optionTypes = new List<string>();

        public bool IsProper(ItemGrade itemGrade, string optionType)
        {
            if (itemGrades.Contains(itemGrade))
            {
                return optionTypes.Contains(optionType);
            }

            return false;
        }
    }
}
