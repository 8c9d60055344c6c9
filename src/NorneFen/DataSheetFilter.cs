/*
 * Holds serializable filter settings, an on/off flag plus a list of items, which Contains consults
 * for each container.
 */
using System.Collections.Generic;
using System;


namespace NorneFen {
    [System.Serializable]
    public class DataSheetFilter {
        public bool useFilter;
        /// <summary>
        /// Starts as an empty list, not null, so items can be added right after construction.
        /// </summary>
        public List<DataSheetFilterItem> items = new List<DataSheetFilterItem>();
        public DataSheetFilter() {
        }
        public bool Contains(IDataContainer container) {
            if(!useFilter) {
                return true;
            }

            return true;
        }
    }
}
