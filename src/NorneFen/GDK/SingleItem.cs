/*
 * Finds and caches the first template prefab in ItemManager whose type is T. Because a null result
 * is not cached, each access searches again until a match exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
    public abstract class SingleItem<T> : IDataContainer where T : Item
    {
        private T mItem;

        public T item
        {
            get
            {
                if (!mItem)
                    mItem = GetTemplate();
                return mItem;
            }
        }

        /********************** protected/private methods **********************/
        protected virtual T GetTemplate()
        {
            List<Item> templateItems = ItemManager.instance.templatePrefabs;
            for (int i = 0; i < templateItems.Count; ++i)
            {
                Item item = templateItems[i];
                if (item is T)
                    return item as T;
            }

            return null;
        }
    }
}
