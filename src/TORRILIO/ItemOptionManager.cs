/*
 * Rolls random options onto equipment and describes the possible ones. DiceOptions resets the
 * item's options, rolls a count from the table for its grade, then that many factors from the
 * first table matching grade and option type. It rolls one value per factor from the first table
 * also matching that factor and writes each into item.itemOptions. Finally it forces an update,
 * logs and marks the item dirty. GetOptionList reads the same tables to show each factor's
 * minimum-to-maximum range. Tables are searched in list order, so an earlier match hides later
 * ones.
 */
using System.Collections.Generic;
using System.Text;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    public class ItemOptionManager : ManagerBase<ItemOptionManager>
    {
        public List<ItemOptionCounts> itemOptionCounts = new List<ItemOptionCounts>();

        public List<ItemOptionFactors> itemOptionFactors = new List<ItemOptionFactors>();

        public List<ItemOptionValues> itemOptionValues = new List<ItemOptionValues>();

        /// <summary>
        /// Reused buffers for rolled results; DiceOptions reads mFactors after DiceOptionFactors
        /// fills it.
        /// </summary>
        private List<ItemOptionCount> mOptionCounts = new List<ItemOptionCount>();

        private List<ItemOptionFactor> mOptionFactors = new List<ItemOptionFactor>();

        private List<ItemOptionValue> mOptionValues = new List<ItemOptionValue>();

        private List<Factor> mFactors = new List<Factor>();

        private static StringBuilder sb = new StringBuilder();

        public void DiceOptions(ItemEquipment item)
        {
            // Options are reset first, so a re-roll replaces the old ones. With a count of zero
            // the item ends up with no options but is still updated, logged and made dirty.
            item.itemOptions.Reset();
            int num = DiceOptionCount(item.itemGrade);
            if (num > 0)
            {
                DiceOptionFactors(mFactors, num, item.itemGrade, item.optionType);
                for (int i = 0; i < mFactors.Count; i++)
                {
                    Factor factor = mFactors[i];
                    // A rolled factor that the container has no slot for is logged as an error and
                    // left out; the other factors are still set.
                    if (!item.itemOptions.HasValue(factor))
                    {
                        LogMon.LogError("ItemOptionManager.DiceOptions() error : can't find factor (" + factor.ToString() + ") in ItemOptionContainer !!!");
                        continue;
                    }

                    float fValue = DiceOptionValue(item.itemGrade, item.optionType, factor);
                    item.itemOptions.SetValue(factor, fValue);
                }
            }

            // The forced update runs before factorString is read and published through UpdateData.
            item.itemOptions.UpdateValues(force: true);
            item.UpdateData("factorString", item.factorString);
            if (debug)
            {
                LogMon.Log("ItemOptionManager.DiceOptions() : Item(" + item.displayName + ") - OptionCount (" + num.ToString() + ")\n" + item.factorString);
            }

            // With a local character, the log goes through that character with the item's values
            // attached; otherwise only items with useSystemLog log on their own.
            if ((bool)D.selfCharacter)
            {
                D.selfCharacter.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "DiceOptions", string.Empty, "Count", num.ToString()).AddLogValues(item);
            }
            else if (item.useSystemLog)
            {
                item.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information, "DiceOptions", string.Empty, "Count", num.ToString());
            }

            item.MakeDirty();
        }

        /// <summary>
        /// Uses only the first table whose grade matches. Returns 0 when no table matches or the
        /// roll yields nothing; otherwise returns the option count of the first rolled entry.
        /// </summary>
        protected virtual int DiceOptionCount(ItemGrade itemGrade)
        {
            ItemOptionCounts itemOptionCounts = null;
            for (int i = 0; i < this.itemOptionCounts.Count; i++)
            {
                if (this.itemOptionCounts[i].itemGrade == itemGrade)
                {
                    itemOptionCounts = this.itemOptionCounts[i];
                    break;
                }
            }

            if (itemOptionCounts == null)
            {
                if (debug)
                {
                    LogMon.Log("ItemOptionManager.DiceOptionCount() : can't find OptionCount dice (" + itemGrade.ToString() + ")");
                }

                return 0;
            }

            itemOptionCounts.DiceCount(mOptionCounts, 1);
            if (mOptionCounts.Count == 0)
            {
                if (debug)
                {
                    LogMon.Log("ItemOptionManager.DiceOptionCount() : DiceCount return empty (" + itemGrade.ToString() + ")");
                }

                return 0;
            }

            if (debug)
            {
                LogMon.Log("ItemOptionManager.DiceOptionCount() : DiceCount return " + mOptionCounts[0].optionCount + " (" + itemGrade.ToString() + ")");
            }

            return mOptionCounts[0].optionCount;
        }

        /// <summary>
        /// The output is always cleared first, so a non-positive count, a missing table or a failed
        /// roll leaves it empty or short. A roll that returns fewer factors than asked is logged,
        /// but what was rolled is still returned; asking for 3 and getting 2 yields those 2.
        /// </summary>
        protected virtual void DiceOptionFactors(List<Factor> optionFactors, int optionCount, ItemGrade itemGrade, string optionType)
        {
            optionFactors.Clear();
            if (optionCount <= 0)
            {
                return;
            }

            ItemOptionFactors itemOptionFactors = null;
            for (int i = 0; i < this.itemOptionFactors.Count; i++)
            {
                if (this.itemOptionFactors[i].IsProper(itemGrade, optionType))
                {
                    itemOptionFactors = this.itemOptionFactors[i];
                    break;
                }
            }

            if (itemOptionFactors == null)
            {
                LogMon.LogError("ItemOptionManager.DiceOptionFactors() error : can't find OptionFactor dice (" + itemGrade.ToString() + ", " + optionType + ")");
                return;
            }

            itemOptionFactors.DiceCountAndRemove(mOptionFactors, optionCount);
            if (mOptionFactors.Count != optionCount)
            {
                LogMon.LogError("ItemOptionManager.DiceOptionFactors() error : DiceCount return empty (" + itemGrade.ToString() + ", " + optionType + ")");
            }

            for (int j = 0; j < mOptionFactors.Count; j++)
            {
                ItemOptionFactor itemOptionFactor = mOptionFactors[j];
                if (debug)
                {
                    LogMon.Log("ItemOptionManager.DiceOptionFactors() : Factor (" + itemOptionFactor.optionFactor.ToString() + ") (" + itemGrade.ToString() + ", " + optionType + ")");
                }

                optionFactors.Add(itemOptionFactor.optionFactor);
            }
        }

        /// <summary>
        /// Returns 0 with an error log when no table matches grade, option type and factor, or the
        /// roll is empty; DiceOptions then writes that 0 as the option value.
        /// </summary>
        protected virtual float DiceOptionValue(ItemGrade itemGrade, string optionType, Factor factor)
        {
            ItemOptionValues itemOptionValues = null;
            for (int i = 0; i < this.itemOptionValues.Count; i++)
            {
                if (this.itemOptionValues[i].IsProper(itemGrade, optionType, factor))
                {
                    itemOptionValues = this.itemOptionValues[i];
                    break;
                }
            }

            if (itemOptionValues == null)
            {
                LogMon.LogError("ItemOptionManager.DiceOptionValues() error : can't find OptionValue dice (" + itemGrade.ToString() + ", " + optionType + ", " + factor.ToString() + ")");
                return 0f;
            }

            itemOptionValues.DiceCountAndRemove(mOptionValues, 1);
            if (mOptionValues.Count == 0)
            {
                LogMon.LogError("ItemOptionManager.DiceOptionValues() error : DiceCount return empty (" + itemGrade.ToString() + ", " + optionType + ", " + factor.ToString() + ")");
                return 0f;
            }

            if (debug)
            {
                LogMon.Log("ItemOptionManager.DiceOptionValues() : DiceCount return " + mOptionValues[0].optionValue + " (" + itemGrade.ToString() + ", " + optionType + ")");
            }

            return mOptionValues[0].optionValue;
        }

        /// <summary>
        /// Builds one line per factor of the first matching factor table, in table order: localized
        /// name, minimum, a tilde, maximum. For example, values 2, 5 and 3 give a range of 2 to 5.
        /// Factors whose range is Vector2.zero, including those with no value table, are left out.
        /// The text is wrapped in FactorManager's option colour when that manager exists, and no
        /// matching table gives an empty string.
        /// </summary>
        public string GetOptionList(ItemGrade itemGrade, string optionType)
        {
            ItemOptionFactors itemOptionFactors = null;
            for (int i = 0; i < this.itemOptionFactors.Count; i++)
            {
                if (this.itemOptionFactors[i].IsProper(itemGrade, optionType))
                {
                    itemOptionFactors = this.itemOptionFactors[i];
                    break;
                }
            }

            if (itemOptionFactors == null)
            {
                return string.Empty;
            }

            sb.Length = 0;
            for (int j = 0; j < itemOptionFactors.spawnDataList.Count; j++)
            {
                ItemOptionFactor itemOptionFactor = itemOptionFactors.spawnDataList[j];
                Vector2 optionValueRange = GetOptionValueRange(itemGrade, optionType, itemOptionFactor.optionFactor);
                if (!(optionValueRange == Vector2.zero))
                {
                    if (sb.Length != 0)
                    {
                        sb.Append("\n");
                    }

                    sb.Append(LocalizationManager.instance.Get($"Stats/{itemOptionFactor.optionFactor}")).Append("   ");
                    FactorManager.GetFactorValue(sb, itemOptionFactor.optionFactor, optionValueRange.x);
                    sb.Append(" ~ ");
                    FactorManager.GetFactorValue(sb, itemOptionFactor.optionFactor, optionValueRange.y);
                }
            }

            if ((bool)ManagerBase<FactorManager>.instance)
            {
                return $"<color=#{ColorUtility.ToHtmlStringRGB(ManagerBase<FactorManager>.instance.itemOptionColor)}>{sb}</color>";
            }

            return sb.ToString();
        }

        /// <summary>
        /// Scans every value of the first matching table, putting the minimum in x and the maximum
        /// in y. It starts from float.MaxValue and float.MinValue so the first value replaces both.
        /// No matching table gives Vector2.zero.
        /// </summary>
        public Vector2 GetOptionValueRange(ItemGrade itemGrade, string optionType, Factor factor)
        {
            ItemOptionValues itemOptionValues = null;
            for (int i = 0; i < this.itemOptionValues.Count; i++)
            {
                if (this.itemOptionValues[i].IsProper(itemGrade, optionType, factor))
                {
                    itemOptionValues = this.itemOptionValues[i];
                    break;
                }
            }

            if (itemOptionValues == null)
            {
                return Vector2.zero;
            }

            Vector2 result = new Vector2(float.MaxValue, float.MinValue);
            for (int j = 0; j < itemOptionValues.spawnDataList.Count; j++)
            {
                ItemOptionValue itemOptionValue = itemOptionValues.spawnDataList[j];
                if (itemOptionValue.optionValue < result.x)
                {
                    result.x = itemOptionValue.optionValue;
                }

                if (itemOptionValue.optionValue > result.y)
                {
                    result.y = itemOptionValue.optionValue;
                }
            }

            return result;
        }
    }
}
