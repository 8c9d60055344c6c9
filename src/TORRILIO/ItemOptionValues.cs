/*
 * Data for rolling the value of one option. Each entry holds a float, and a table applies only
 * when IsProper finds the item's grade, option type and factor all in its lists. ItemOptionManager
 * uses the first matching table both to roll values and to report their range.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class ItemOptionValue : ObjectSpawnDataBase
    {
        public float optionValue;
    }

    [Serializable]
    public class ItemOptionValues : ObjectSpawnerGeneric_NM<ItemOptionValue>
    {
        public List<ItemGrade> itemGrades = new List<ItemGrade>();

        public List<string> optionTypes = new List<string>();

        public List<Factor> factors = new List<Factor>();

        public bool IsProper(ItemGrade itemGrade, string optionType, Factor factor)
        {
            if (itemGrades.Contains(itemGrade) && optionTypes.Contains(optionType))
            {
                return factors.Contains(factor);
            }

            return false;
        }
    }
}
