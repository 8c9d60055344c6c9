/*
 * Component holding an inspector-editable list of Currency entries, with indexed access that
 * clamps by default.
 */
namespace TORRILIO
{
    using System.Collections.Generic;
    using UnityEngine;

    public class CurrencyList : MonoBehaviour
    {
        public List<Currency> currencyList = new List<Currency>();

        public int count
        {
            get
            {
                return this.currencyList.Count;
            }
        }
        /// <summary>
        /// Returns null when empty. With clamp, an index of -3 gives the first entry and 99 gives
        /// the last; without clamp, an out-of-range index throws.
        /// </summary>
        public Currency GetCurrency(int index, bool clamp = true)
        {
            if (this.count == 0)
                return null;

            if (clamp)
                index = Mathf.Clamp(index, 0, this.count - 1);

            return this.currencyList[index];
        }

    }
}
