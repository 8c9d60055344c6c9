/*
 * Keeps clones of GameObject templates for reuse instead of destroying them. Instantiate takes a
 * Cached clone from the template's cache, or creates one and tags it with a CachedObject, then
 * marks it InUse with the cache's Guid. The static Destroy sends a clone back through Return,
 * which parks it under cacheRoot as Cached. Caches are found by template instance ID when cloning
 * and by Guid when returning, and the list and both dictionaries are always added to and removed
 * from together. A Single scene load or a Quitting or Restarting status clears every cache, while
 * an additive load trims ready clones to what registered ObjectCachePreloader components ask for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using NorneFen.Util;
using Object = UnityEngine.Object;

namespace NorneFen
{
    #region ObjectCacheManager

    public class ObjectCacheManager : ManagerBase<ObjectCacheManager>
    {
        //- Types

        protected class Cache
        {
            /// <summary>
            /// Copied at creation so logs and the admin view can still name the template after it
            /// is destroyed.
            /// </summary>
            public string templateName;

            /// <summary>
            /// Stored on each clone's CachedObject; Return and Remove find the cache through it.
            /// </summary>
            public Guid cacheId;

            public GameObject template;

            /// <summary>
            /// Taken once at creation, so the dictionary entry can still be removed after the
            /// template object is gone.
            /// </summary>
            public int templateInstanceId;

            /// <summary>
            /// Clones in Cached status waiting under cacheRoot; entries turn null when Unity
            /// destroys the object, and Instantiate, ClearUnusedObjects and ClearDestroyedObjects
            /// prune those.
            /// </summary>
            public List<CachedObject> readyObjects = new List<CachedObject>();

            /// <summary>
            /// Clones handed out and not yet returned; only a count, so in-use clones are reachable
            /// through their own CachedObject alone.
            /// </summary>
            public int usingObjectCount;

            public bool isAdminOpened;

            public Cache() { }

            public int totalObjectCount { get { return readyObjects.Count + usingObjectCount; } }

            /// <summary>
            /// Instances come from ObjectPoolManager and may have been used before, so every field
            /// is set here, including clearing the ready list.
            /// </summary>
            public static Cache New(GameObject template)
            {
                Cache cache = ObjectPoolManager.New<Cache>();
                cache.templateName = template.name;
                cache.cacheId = Guid.NewGuid();
                cache.template = template;
                cache.templateInstanceId = template.GetInstanceID();
                cache.readyObjects.Clear();
                cache.usingObjectCount = 0;
                cache.isAdminOpened = false;
                return cache;
            }

            /// <summary>
            /// Resets every field and hands the object back to ObjectPoolManager; the cache must
            /// not be touched afterward, since New can give it out again.
            /// </summary>
            public void Dispose()
            {
                templateName = null;
                cacheId = Guid.Empty;
                template = null;
                templateInstanceId = 0;
                readyObjects.Clear();
                usingObjectCount = 0;
                isAdminOpened = false;
                ObjectPoolManager.Return(this);
            }
        }

        //- Fields

        public bool useCache = true;//! 'true' only in run-time;

        public bool traceCallStack;

        public RectTransform cacheRoot;//! Do not use RectTransformEx, it can cause a width error when a child object is cloned !!!;

        /// <summary>
        /// When debug is on, Instantiate logs every call whose template name equals this, compared
        /// ordinally.
        /// </summary>
        public string debugTemplateName = string.Empty;

        protected Dictionary<Int32, Cache> mCacheDictByTemplate = new Dictionary<Int32, Cache>();//! Key is templateInstanceId, To compare an existing template quickly ;

        protected Dictionary<Guid, Cache> mCacheDictById = new Dictionary<Guid, Cache>();//! Key is Guid, To find a cache quickly in OnDestroy() !!!;

        protected List<Cache> mCacheList = new List<Cache>();//! To display admin quickly;

        static StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Shared scratch list for the parent check in Instantiate, cleared before and after use.
        /// </summary>
        static List<CachedObject> mTempCachedObject = new List<CachedObject>(); //! To avoid GC;

        // Total counter

        private int mObjectsInUse;

        /// <summary>
        /// Both totals are recomputed inside DrawAdmin after being printed, so the panel shows the
        /// figures from the previous draw.
        /// </summary>
        private int mObjectsInCache;

        //- Properties

        public override bool hasAdminContent { get { return true; } }

        //- Unity Events & Callbacks

        public override void OnPostAwake()
        {
            base.OnPostAwake();

            // A root made here is inactive, so clones parked under it are inactive in the
            // hierarchy whatever their own active flag.
            if (!cacheRoot)
            {
                cacheRoot = new GameObject("Root").AddComponent<RectTransform>();
                cacheRoot.SetParent(transform);
                cacheRoot.gameObject.AddComponent<Canvas>();
                cacheRoot.gameObject.SetActive(false);
            }

            // AppManager Callback
            AppManager.onChangeAppStatus.Add(OnChangedAppStatus);

            // In OnDestory() callback, the method be given an invalid cache of the cache holder list. So, scene change detection for cache clear is needed.
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Unsubscribes what OnPostAwake subscribed, so the static event lists keep no callback to
        /// a destroyed manager.
        /// </summary>
        protected virtual void OnDestroy()
        {
            AppManager.onChangeAppStatus.Remove(OnChangedAppStatus);

            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        // Callback from AppManager
        protected virtual void OnChangedAppStatus(AppManager.Status oldStatus, AppManager.Status newStatus)
        {
            // Any other status change leaves the caches as they are.
            if (newStatus == AppManager.Status.Quitting || newStatus == AppManager.Status.Restarting)
            {
                Clear();
            }
        }

        #region Admin

        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            traceCallStack = UnityGUI.Toggle("Trace Stack (Cache)", traceCallStack);

            UnityGUI.Label("------------- Cache --------------", string.Empty);
            DrawAdmin();

            UnityGUI.Label("------------- Pool --------------", string.Empty);
            ObjectPoolManager.DrawAdmin();
        }

        #endregion

        //- Methods

        protected Cache GetCache(GameObject template, bool add)
        {
            Cache cache;
            // Keyed by GetInstanceID, so two templates with the same name get separate caches.
            if (!mCacheDictByTemplate.TryGetValue(template.GetInstanceID(), out cache))
            {
                // With add false, a template never seen gives null rather than a new cache.
                if (!add) return null;

                cache = Cache.New(template);
                // All three collections are filled together; RemoveCache and Clear keep them in
                // step.
                mCacheList.Add(cache);
                mCacheDictByTemplate.Add(cache.templateInstanceId, cache);
                mCacheDictById.Add(cache.cacheId, cache);
            }
            return cache;
        }

        protected Cache GetCache(Guid cacheId)
        {
            Cache cacheOut;
            // Null for an unknown Guid, including one whose cache was removed or cleared.
            if (!mCacheDictById.TryGetValue(cacheId, out cacheOut)) return null;

            return cacheOut;
        }

        //- Contol list methods

        #region Contol list methods

        protected List<ObjectCachePreloader> mPreloaderList = new List<ObjectCachePreloader>();

        public void RegisterPreloader(ObjectCachePreloader preloader)
        {
            // Registering twice is ignored, so each preloader counts once in GetPreloadCount.
            if (mPreloaderList.Contains(preloader)) return;

            mPreloaderList.Add(preloader);
        }

        public void UnregisterPreloader(ObjectCachePreloader preloader)
        {
            mPreloaderList.Remove(preloader);
        }

        public int GetPreloadCount(GameObject gameObject)
        {
            int result = 0;
            // Sums over every registered preloader: two preloaders asking for 5 and 3 copies of
            // one template give 8.
            for (int n = 0; n < mPreloaderList.Count; n++)
            {
                ObjectCachePreloader preloader = mPreloaderList[n];
                // Skips preloaders Unity has destroyed that are still in the list.
                if (!preloader) continue;

                result += preloader.GetPreloadCount(gameObject);
            }
            return result;
        }

        public void ClearUnusedObjects(bool checkPreloader = true)
        {
            sb.Length = 0;
            sb.Append("ObjectCacheManager.ClearUnusedObjects() :");

            for (int n = 0; n < mCacheList.Count; n++)
            {
                Cache cache = mCacheList[n];
                GameObject template = cache.template;
                int preloadCount = GetPreloadCount(template);

                // Ready clones kept are those the preloaders want beyond the ones in use: preload
                // 5 with 2 in use keeps 3; preload 2 with 4 in use keeps none. A destroyed
                // template keeps none.
                int ignoreReadyCount = template ? Mathf.Max(0, preloadCount - cache.usingObjectCount) : 0;

                List<CachedObject> destroyList = ObjectPoolManager.NewList<CachedObject>();

                // Every entry from ignoreReadyCount on is removed, and m-- keeps the index on the
                // entry that slid down. Null entries are dropped without a Destroy call.
                for (int m = ignoreReadyCount; m < cache.readyObjects.Count; m++)
                {
                    if (cache.readyObjects[m]) destroyList.Add(cache.readyObjects[m]);

                    cache.readyObjects.RemoveAt(m--);
                }

                foreach (CachedObject cached in destroyList)
                {
                    // Marking Destroying first turns any Return on these clones, or CachedObject
                    // children under them, into a no-op before Unity's delayed destroy runs.
                    WillDestroy(cached.gameObject);
                    Object.Destroy(cached.gameObject);
                }

                destroyList.Clear();
                ObjectPoolManager.ReturnList(destroyList);

                // The cache goes once its template is destroyed, or when nothing is in use and no
                // preloader asks for it; clones still in use then find no cache on Return and are
                // destroyed.
                if (!template || (cache.usingObjectCount == 0 && preloadCount == 0))
                {
                    sb.Append("\n");
                    if (!template) sb.Append("<color=#ff0000>");
                    sb.Append(cache.templateName);
                    if (!template) sb.Append("</color>");
                    

                    // n-- keeps the loop on the cache that moved into this slot.
                    RemoveCache(n--);
                }
            }

            LogMon.Log(sb.ToString());
        }

        public void ReportToConsole()
        {
            // Largest caches first; caches whose template is destroyed are left out of the report.
            mCacheList.Sort(CompareCache);

            sb.Length = 0;
            for (int n = 0; n < mCacheList.Count; n++)
            {
                Cache cache = mCacheList[n];
                if (!cache.template) continue;

                sb.Append("\n");
                sb.Append("Template(").Append(cache.template.name).Append(") : ").Append(cache.usingObjectCount).Append(" / ").Append(cache.totalObjectCount);
            }

            LogMon.Log("ObjectCacheManager.ReportToConsole() :" + sb.ToString_GC());
        }

        public void DrawAdmin()
        {
            // The three counts should match; a difference shows the collections fell out of step.
            UnityGUI.Label("* Object Templates (List/DictTemp/DictId)", mCacheList.Count.ToString() + " / " + mCacheDictByTemplate.Count.ToString() + " / " + mCacheDictById.Count.ToString());
            UnityGUI.Label("* Objects In Use", mObjectsInUse.ToString());
            UnityGUI.Label("* Objects In Cache ", mObjectsInCache.ToString());
            mCacheList.Sort(CompareCache);//! To display sorted by cached object size;
            mObjectsInUse = 0;
            mObjectsInCache = 0;
            for (int n = 0; n < mCacheList.Count; n++)
            {
                Cache cache = mCacheList[n];

                sb.Length = 0;
                sb.Append("Template(");
                if (!cache.template) sb.Append("<color=#ff0000>");
                sb.Append(cache.templateName);
                if (!cache.template) sb.Append("</color>");
                sb.Append(") : ").Append(cache.usingObjectCount).Append(" / ").Append(cache.totalObjectCount);

                UnityGUI.BeginHorizontal();
                {
                    UnityGUI.Label(sb.ToString_GC(), string.Empty);
                }
                UnityGUI.EndHorizontal();

                mObjectsInUse += cache.usingObjectCount;
                // Ready count is total minus in use, which equals readyObjects.Count including any
                // null entries.
                mObjectsInCache += cache.totalObjectCount - cache.usingObjectCount;
            }
        }

        #endregion

        //- Pooling methods

        #region Pooling methods

        private int CompareCache(Cache c1, Cache c2)
        {
            // Descending by total: c1 with 3 and c2 with 7 gives 4, so c2 sorts first.
            return c2.totalObjectCount - c1.totalObjectCount;
        }

        protected virtual void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A Single load replaces every scene, so all caches go; an additive load keeps them
            // and only trims.
            if (mode == LoadSceneMode.Single)
            {
                if (debug) ReportToConsole();
                Clear();
            }
            else
            {
                ClearUnusedObjects();//! Avoid of 'DontDestroyOnLoad()' objects
            }
        }

        public bool IsCachedObject(GameObject go)
        {
            CachedObject cachedObjects = go.GetComponent<CachedObject>();
            return cachedObjects && cachedObjects.status == CachedObject.Status.Cached;//! Must be 'Cached' status !!!;
        }

        public T InstantiateComponent<T>(T template, Transform parent = null, bool attachToParent = true) where T : Component
        {
            GameObject instance = Instantiate(template.gameObject, parent, attachToParent);
            // Null when Instantiate returns null.
            return instance ? instance.GetComponent<T>() : null;
        }

        public GameObject Instantiate(GameObject template, Transform parent = null, bool attachToParent = true)
        {
            if (!template) return null;

            //- Check parent validation

            if (parent)
            {
                mTempCachedObject.Clear();
                // Collects CachedObject components on the parent and its ancestors; a parent that
                // is itself a parked or dying clone is reported, but the clone is still made.
                parent.GetComponentsInParents(mTempCachedObject);

                foreach (CachedObject co in mTempCachedObject)
                {
                    if (co.status != CachedObject.Status.InUse)
                    {
                        LogMon.LogError("ObjectCacheManager.Instantiate() error : Template (" + template.name + "), Parent CachedObject (" + co.name + ").status (" + co.status + ") is not valid !!!", template);
                    }
                }

                mTempCachedObject.Clear();
            }

            //- Make instance

            if (debug && debugTemplateName.Equals(template.name, StringComparison.Ordinal))
            {
                LogMon.Log("ObjectCacheManager.Instantiate() : Template (" + template.name + "), Parent (" + (parent ? parent.name : "null") + "), AttachToParent (" + attachToParent.ToString() + ")");
            }

            // With caching off the clone is not tagged, bound to a cache or counted here.
            if (!useCache)
            {
                return NorneFen.Util.Generic.Instantiate(template, parent, attachToParent);
            }

            Cache cache = GetCache(template, true);

            GameObject instance = null;
            CachedObject cached = null;
            // Takes the first usable ready clone, pruning bad entries on the way.
            for (int n = 0; n < cache.readyObjects.Count; n++)
            {
                cached = cache.readyObjects[n];

                if (cached == null)
                {
                    cache.readyObjects.RemoveAt(n--);//! Removing destroyed object !!!
                }
                else if (cached.status != CachedObject.Status.Cached)
                {
                    // A ready entry not in Cached status was changed after being parked; it is
                    // dropped from the list, not destroyed.
                    LogMon.LogError("ObjectCacheManager.Instantiate() error : Template (" + template.name + "), CachedObject.status (" + cached.status + ") is not Cached !!!\n" + cached.GetAllCallStacks(), cached);
                    cache.readyObjects.RemoveAt(n--);
                }
                else
                {
                    instance = cached.gameObject;
                    cache.readyObjects.Remove(cached);
                    NorneFen.Util.Generic.Invoke(instance, "InstantiateFromCache");

                    NorneFen.Util.Generic.PostInstantiate(instance, template, parent, attachToParent);

                    break;
                }
            }

            // Reached when the ready list was empty or held only bad entries; cached is reassigned
            // here, so a rejected entry left in it by the loop is never tagged.
            if (!instance)
            {
                instance = NorneFen.Util.Generic.Instantiate(template, parent, attachToParent);
                //! To avoid GC, GetOrAdd.
                cached = instance.GetOrAddComponent<CachedObject>();
            }

            // Both paths end here: the clone is marked InUse, bound to this cache and counted.
            cached.AddCallStack();
            cached.status = CachedObject.Status.InUse;
            cached.cacheId = cache.cacheId;
            cache.usingObjectCount++;

            return instance;
        }

        public void Preload(GameObject template, int instances)
        {
            // Negative counts also create nothing, since the loop never runs.
            if (!useCache || !template || instances == 0) return;

            Cache cache = GetCache(template, true);

            for (int n = 0; n < instances; n++)
            {
                // Preloaded clones go straight to the ready list under cacheRoot and leave
                // usingObjectCount unchanged.
                GameObject instance = NorneFen.Util.Generic.Instantiate(template, cacheRoot, true);
                CachedObject cached = instance.GetOrAddComponent<CachedObject>();//! To avoid GC, GetOrAdd;
                cached.status = CachedObject.Status.Cached;
                cached.cacheId = cache.cacheId;
                cache.readyObjects.Add(cached);
            }
        }

        /// <summary>
        /// Reached through SetDestroyed for a clone that is going away: it stops counting as in use
        /// but is not put back on the ready list. With no cache or a destroyed template only the
        /// call stack is recorded.
        /// </summary>
        protected void Remove(CachedObject cached)
        {
            cached.AddCallStack();

            Cache cache;
            if (!mCacheDictById.TryGetValue(cached.cacheId, out cache) || cache == null || !cache.template) return;

            cached.status = CachedObject.Status.Cached;
            cache.usingObjectCount--;
        }

        protected void Return(CachedObject cached)
        {
            if (!cached) return;

            if (!cacheRoot)
            {
                LogMon.LogError("ObjectCacheManager.AssertReturnObject() error : cache root is null !!!", cached);
                return;
            }

            cached.AddCallStack();

            // A clone already Destroyed is destroyed rather than parked.
            if (cached.status == CachedObject.Status.Destroyed)
            {
                WillDestroy(cached.gameObject);
                Object.Destroy(cached.gameObject);//! Destroying will be processed in next frame (Delayed) !!!
                return;
            }

            // Returning twice, or returning a clone already being destroyed, does nothing.
            if (cached.status == CachedObject.Status.Destroying || cached.status == CachedObject.Status.Cached) return;
            if (cached.status != CachedObject.Status.InUse)
            {
                LogMon.LogError("ObjectCacheManager.Return() error : CachedObject (" + cached.name + ").status (" + cached.status + ") is not valid !!!\n" + cached.GetAllCallStacks(), cached);
                return;
            }

            Cache cache;
            // Clones of a cleared or removed cache, or of a destroyed template, have nowhere to go
            // and are destroyed.
            if (!mCacheDictById.TryGetValue(cached.cacheId, out cache) || cache == null || !cache.template)
            {
                WillDestroy(cached.gameObject);
                Object.Destroy(cached.gameObject);
                return;
            }

            if (cached.gameObject.activeSelf != cache.template.activeSelf)
            {
                cached.gameObject.SetActive(cache.template.activeSelf);//! to make a ready-activated state;
            }

            // Status becomes Cached before the OnReturnToCache hook runs, so a Return set off from
            // inside the hook is ignored.
            cached.status = CachedObject.Status.Cached;

            NorneFen.Util.Generic.Invoke(cached.gameObject, "OnReturnToCache");

            cache.usingObjectCount--;
            cache.readyObjects.Add(cached);
            // Reparented under cacheRoot and given the template's local position, rotation and
            // scale, so the next Instantiate starts from the template's layout.
            cached.transform.SetParent(cacheRoot);
            cached.transform.localPosition = cache.template.transform.localPosition;
            cached.transform.localRotation = cache.template.transform.localRotation;
            cached.transform.localScale = cache.template.transform.localScale;
        }

        /// <summary>
        /// Only ready clones are destroyed; clones in use keep a cacheId that no cache holds
        /// afterward, so their later Return destroys them.
        /// </summary>
        public void Clear()
        {
            for (int n = 0; n < mCacheList.Count; n++)
            {
                Cache cache = mCacheList[n];
                GameObject template = cache.template;

                List<CachedObject> destroyList = ObjectPoolManager.NewList<CachedObject>();

                foreach (CachedObject go in cache.readyObjects)
                {
                    if (go) destroyList.Add(go);
                }
                foreach (CachedObject cached in destroyList)
                {
                    WillDestroy(cached.gameObject); //! Will destroy immediately !!!;
                    Object.Destroy(cached.gameObject);
                }
                destroyList.Clear();
                ObjectPoolManager.ReturnList(destroyList);

                // Dispose hands the cache back to ObjectPoolManager, so no reference to it may be
                // kept.
                cache.Dispose();
            }

            mCacheDictById.Clear();
            mCacheDictByTemplate.Clear();
            mCacheList.Clear();
        }

        public void ClearDestroyedObjects()
        {
            for (int n = 0; n < mCacheList.Count; n++)
            {
                Cache cache = mCacheList[n];
                GameObject template = cache.template;

                // Live template: only null ready entries are pruned, with a warning. Destroyed
                // template: its ready clones are destroyed and the cache removed.
                if (template != null)
                {
                    for (int m = 0; m < cache.readyObjects.Count; m++)
                    {
                        if (cache.readyObjects[m] == null)
                        {
                            LogMon.LogWarning("<color=#ffff00>ObjectCacheManager.ClearDestroyedObjects() : Found in readyObjects (" + cache.templateName + ") !!!</color>", template);
                            cache.readyObjects.RemoveAt(m--);//! Removing destroyed object !!!;
                        }
                    }
                }
                else
                {
                    LogMon.Log("<color=#ffff00>ObjectCacheManager.ClearDestroyedObjects() : Found in destroyed template (" + cache.templateName + ") !!!</color>");

                    for (int m = 0; m < cache.readyObjects.Count; m++)
                    {
                        CachedObject cached = cache.readyObjects[m];
                        if (!cached) continue;
                        // The whole copy GameObject is destroyed, not only its CachedObject
                        // component.
                        WillDestroy(cached.gameObject);
                        Object.Destroy(cached.gameObject);
                    }

                    // RemoveCache also disposes the cache.
                    RemoveCache(n--);
                }
            }
        }

        private void RemoveCache(int index)
        {
            // An out-of-range index is logged and ignored, leaving all collections untouched.
            if (mCacheList.Count <= index)
            {
                LogMon.LogError("ObjectCacheManager.RemoveCache() error : ListCount (" + mCacheList.Count + "), Index (" + index + ")");
                return;
            }
            Cache cache = mCacheList[index];
            mCacheList.RemoveAt(index);

            // Missing dictionary entries are logged, but removal and Dispose still go ahead.
            if (!mCacheDictById.Remove(cache.cacheId))
            {
                LogMon.LogError("ObjectCacheManager.RemoveCache() error : Cache (" + cache.templateName + "), Can't find in DictById (" + cache.cacheId + ")");
            }
            if (!mCacheDictByTemplate.Remove(cache.templateInstanceId))
            {
                LogMon.LogError("ObjectCacheManager.RemoveCache() error : Cache (" + cache.templateName + "), Can't find in DictByTemplate (" + cache.templateInstanceId + ")");
            }

            cache.Dispose();
        }

        #endregion

        #region Derived methods

        public static void Destroy(GameObject gameObject)
        {
            // Only the root object's CachedObject is checked; nested clones travel along as its
            // children, while ReturnAll returns each one separately.
            CachedObject cached = gameObject.GetComponent<CachedObject>();
            // Without a manager instance the object is destroyed outright.
            if (cached && instance) instance.Return(cached);
            else Object.Destroy(gameObject);
        }

        public static void SetDestroyed(CachedObject cached)
        {
            if (instance) instance.Remove(cached);
            // Cleared after Remove has used it to find the cache.
            cached.cacheId = Guid.Empty;
        }

        public static void WillDestroy(GameObject clone)
        {
            TraverseAll(clone, delegate (CachedObject cached)
            {
                // Destroyed is left as is; anything else becomes Destroying, which Return ignores.
                if (cached.status != CachedObject.Status.Destroyed)
                {
                    cached.AddCallStack();
                    cached.status = CachedObject.Status.Destroying;
                }
            });
        }

        /// <summary>
        /// Each CachedObject in the hierarchy, the root included, is returned on its own, so each
        /// becomes a separate ready clone under cacheRoot.
        /// </summary>
        public static void ReturnAll(GameObject gameObject)
        {
            TraverseAll(gameObject, delegate (CachedObject co)
            {
                if (instance) instance.Return(co);
                else Object.Destroy(co.gameObject);
            });
        }

        public static void TraverseAll(GameObject gameObject, Action<CachedObject> onTraverse)
        {
            if (onTraverse == null) return;

            string callback = onTraverse.Method.ToString();

            List<CachedObject> resultList = ObjectPoolManager.NewList<CachedObject>();

            // Includes inactive objects and the root itself.
            gameObject.GetComponentsInChildren(true, resultList);

            // An exception from the callback is logged and ends the walk early, but the list still
            // goes back to the pool.
            try
            {
                foreach (CachedObject co in resultList)
                {
                    onTraverse(co);
                }
            }
            catch (Exception e)
            {
                LogMon.LogException(e);
            }

            ObjectPoolManager.ReturnList(resultList);
        }

        #endregion
    }

    #endregion
}
