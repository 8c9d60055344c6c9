/*
 * Builds the text for a side-by-side item stat comparison: the target item's summed stat factors,
 * their difference from a source item, and both items' option strings, all published through
 * UpdateData. Assigning targetItem or sourceItem triggers RefreshInfo. RefreshInfo may pick the
 * source itself from what the owner wears in the same slot. It then calls MakeFactorString twice:
 * once without a source for the totals and once with it for the diff. The static StringBuilder and
 * FactorContainerAll are shared by every instance. AlignStrings pads each pair of strings with
 * blank lines so the two columns have matching line counts.
 */
using System.Text;
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
    public class ItemInfo : IDataContainer
    {
        /// <summary>
        /// Not observable; RefreshInfo stores its argument here and also puts it in front of
        /// statsDiff, but not statsTotal.
        /// </summary>
        public string header = string.Empty;

        [DataObservable]
        public string statsTotal = string.Empty;

        [DataObservable]
        public string statsDiff = string.Empty;

        [DataObservable]
        public string targetOption = string.Empty;

        [DataObservable]
        public string sourceOption = string.Empty;

        /// <summary>
        /// Scratch accumulator reused by every MakeFactorString call, so its contents only mean
        /// something until the next call.
        /// </summary>
        public static FactorContainerAll resultFactor = new FactorContainerAll();

        /// <summary>
        /// Shared by all instances; its length is reset before each string is built.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        private Item mSourceItem;

        private Item mTargetItem;

        /// <summary>
        /// True while mSourceItem was chosen by RefreshInfo from the owner's equipment rather than
        /// assigned through sourceItem; a later refresh clears such a source when no auto-pick
        /// happens.
        /// </summary>
        private bool mSourceAuto;

        [DataObservable]
        public Item sourceItem
        {
            get => mSourceItem;
            set
            {
                // Only a different item triggers work. The assignment marks the source as manual
                // and rebuilds every string with RefreshInfo's defaults, which also resets header
                // to empty.
                if (!(mSourceItem == value))
                {
                    mSourceItem = value;
                    mSourceAuto = false;
                    RefreshInfo();
                }
            }
        }

        [DataObservable]
        public Item targetItem
        {
            get => mTargetItem;
            set
            {
                // Unlike sourceItem, changing the target leaves mSourceAuto as it is, so
                // RefreshInfo can still replace or drop an auto-picked source.
                if (!(mTargetItem == value))
                {
                    mTargetItem = value;
                    RefreshInfo();
                }
            }
        }

        /// <summary>
        /// Appends one line per non-zero factor of target minus source to sb, adding a newline
        /// first only when sb already holds text such as a header. The target's total and option
        /// factors are summed, then the source's are subtracted when a source exists. With isDiff,
        /// positive values are wrapped in a yellow colour tag and negative ones in red. For
        /// example, target attack 12 and source attack 9 give a yellow line for 3, while equal
        /// values produce no line.
        /// </summary>
        public static void MakeFactorString(StringBuilder sb, Item sourceItem, Item targetItem, bool isDiff)
        {
            resultFactor.Reset();
            if (targetItem.displayTotalFactors != null)
            {
                resultFactor.ApplyValues(targetItem.displayTotalFactors);
            }

            if (targetItem.displayOptionFactors != null)
            {
                resultFactor.ApplyValues(targetItem.displayOptionFactors, false);
            }

            if ((bool)sourceItem)
            {
                if (sourceItem.displayTotalFactors != null)
                {
                    resultFactor.SubtractValues(sourceItem.displayTotalFactors);
                }

                if (sourceItem.displayOptionFactors != null)
                {
                    resultFactor.SubtractValues(sourceItem.displayOptionFactors);
                }
            }

            EnumInfo enumInfo = EnumInfo.GetEnumInfo(typeof(Factor));
            // Walks every factor slot by index and skips slots without a value or netting to
            // exactly zero, so with a null source this simply lists each non-zero target stat.
            for (int j = 0; j < resultFactor.enumValues.Length; j++)
            {
                if (!resultFactor.HasValue(j))
                {
                    continue;
                }

                float num = resultFactor.GetValue(j);
                if (num != 0f)
                {
                    Factor factor = (Factor)enumInfo.indexToValue[j];
                    if (sb.Length != 0)
                    {
                        sb.Append("\n");
                    }

                    sb.Append(LocalizationManager.instance.Get("Stats/" + NorneFen.GDK.ValueContainerEnum_NM<Factor>.enumInfo.indexToName[j]));
                    sb.Append("   ");
                    if (isDiff)
                    {
                        sb.Append((num > 0f) ? "<color=#ffff00>" : "<color=#ff0000>");
                    }

                    FactorManager.GetFactorValue(sb, factor, num, isDiff);
                    if (isDiff)
                    {
                        sb.Append("</color>");
                    }
                }
            }
        }

        public void Clear()
        {
            header = string.Empty;
            statsDiff = string.Empty;
            statsTotal = string.Empty;
            targetOption = string.Empty;
            sourceOption = string.Empty;
            sb.Length = 0;
        }

        public void RefreshInfo(string header = "", bool alignStrings = true, bool diffWithSlot2 = false)
        {
            Clear();
            this.header = header;
            // With no target, or an unidentified one, the strings just cleared are published as
            // they are.
            if (!targetItem || targetItem.isUnknown)
            {
                this.UpdateData();
                return;
            }

            ItemEquipment itemEquipment = targetItem as ItemEquipment;
            // An unequipped equipment item whose owner has an equipment container is compared with
            // the item in its equipSlot, or in equipSlot2 when diffWithSlot2 is set. The field is
            // written directly so the sourceItem setter does not re-enter RefreshInfo; this also
            // overrides a source assigned by hand.
            if (!targetItem.isEquipped && (bool)itemEquipment && (bool)targetItem.owner && (bool)targetItem.owner.itemEquipments)
            {
                mSourceItem = targetItem.owner.itemEquipments.GetItem(diffWithSlot2 ? itemEquipment.equipSlot2 : itemEquipment.equipSlot) as Item;
                mSourceAuto = true;
            }
            else if (mSourceAuto)
            {
                mSourceItem = null;
                mSourceAuto = false;
            }

            sb.Length = 0;
            // A null source yields plain totals without colour tags. The second pass starts with
            // header, so the diff lines follow it.
            MakeFactorString(sb, null, targetItem, false);
            statsTotal = sb.ToString();
            sb.Length = 0;
            sb.Append(header);
            MakeFactorString(sb, sourceItem, targetItem, true);
            statsDiff = sb.ToString();
            targetOption = targetItem.optionString;
            // sourceOption stays empty from Clear when there is no source.
            if ((bool)sourceItem)
            {
                sourceOption = sourceItem.optionString;
            }

            if (alignStrings)
            {
                AlignStrings();
            }

            this.UpdateData();
        }

        public void AlignStrings()
        {
            // Pads the shorter of statsTotal and statsDiff with space-newline pairs up to the
            // longer line count. Once the other string has text, an empty string counts as one
            // line, because its first padding already makes a line. For example, a 3-line
            // statsTotal and an empty statsDiff get two appends on statsDiff, which then counts as
            // 3 lines.
            int stringLine = GetStringLine(statsTotal);
            int stringLine2 = GetStringLine(statsDiff);
            int num = Mathf.Max(stringLine, stringLine2);
            if (num > 0)
            {
                if (stringLine == 0)
                {
                    stringLine = 1;
                }

                if (stringLine2 == 0)
                {
                    stringLine2 = 1;
                }
            }

            for (int i = stringLine; i < num; i++)
            {
                statsTotal += " \n";
            }

            for (int j = stringLine2; j < num; j++)
            {
                statsDiff += " \n";
            }

            // The option pair is padded the same way, but an empty option string's count is not
            // raised to one.
            int stringLine3 = GetStringLine(targetOption);
            int stringLine4 = GetStringLine(sourceOption);
            int num2 = Mathf.Max(stringLine3, stringLine4);
            for (int k = stringLine3; k < num2; k++)
            {
                targetOption += " \n";
            }

            for (int l = stringLine4; l < num2; l++)
            {
                sourceOption += " \n";
            }
        }

        /// <summary>
        /// Counts newline characters plus one, with null or empty counting as zero; a string
        /// containing two newlines counts as 3 lines, including when one of them is trailing.
        /// </summary>
        public static int GetStringLine(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0;
            }

            int num = 1;
            for (int i = 0; i < value.Length; i++)
            {
                if (value.Substring(i, 1) == "\n")
                {
                    num++;
                }
            }

            return num;
        }
    }
}
