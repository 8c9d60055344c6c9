/*
 * Lists templates and copy counts to place in ObjectCacheManager at Start, and stays registered
 * while alive so the manager's trimming keeps that many ready clones; OnDestroy unregisters it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    #region class ObjectCachePreloader

    public class ObjectCachePreloader : MonoBehaviour
    {
        [Serializable]
        public class LoadEntry
        {
            public GameObject template;

            /// <summary>
            /// Default copy count, also used for entries created by GetEntry.
            /// </summary>
            public int instances = 5;
        }

        //- Fields

        [AdvancedList("", true)]
        public List<LoadEntry> objectsToLoad = new List<LoadEntry>();

        //- Unity Events & Callbacks

        protected virtual void Start()
        {

            // Without a manager the preloader neither registers nor preloads.
            if (!ObjectCacheManager.instance) return;

            ObjectCacheManager.instance.RegisterPreloader(this);

            for (int n = 0; n < objectsToLoad.Count; n++)
            {
                LoadEntry entry = objectsToLoad[n];

                if (entry.template) ObjectCacheManager.instance.Preload(entry.template, entry.instances);
            }
        }

        protected virtual void OnDestroy()
        {
            if (ObjectCacheManager.instance)
                ObjectCacheManager.instance.UnregisterPreloader(this);
        }

        //- Methods

        public LoadEntry GetEntry(GameObject go, bool add)
        {
            for (int n = 0; n < objectsToLoad.Count; n++)
            {
                LoadEntry entry = objectsToLoad[n];
                // Compared by reference; the first match wins.
                if (entry.template == go) return entry;
            }

            if (add)
            {
                LoadEntry entry = new LoadEntry();
                entry.template = go;
                objectsToLoad.Add(entry);
                return entry;
            }

            return null;
        }

        public int GetPreloadCount(GameObject go)
        {
            LoadEntry entry = GetEntry(go, false);
            // Only the first entry for a template counts, though Start preloads every entry; no
            // entry gives 0.
            return entry != null ? entry.instances : 0;
        }
    }

    #endregion
}
