/*
 * Loads a scene template's Unity levels and tracks the objects placed in it. LoadSceneAsync, run
 * as a coroutine, loads an optional main level in Single mode and an optional additive level, by
 * name or from an asset bundle. It adopts SceneManager's lastLoadedRes when the load changed it,
 * or falls back to sceneResRef, then sets up the SceneMap and notifies objects and listeners;
 * UnloadScene undoes this. AddObject files objects in a container, the SceneGrid and the map.
 * SceneGrid buckets objects into XZ cells over the scene bounds and, each LateUpdate, moves those
 * that changed cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneFen.GDK
{
    public class Scene : TemplateAndInstance<Scene>
    {
        /// <summary>
        /// Empty means sceneLevel is loaded by name through Navigation; otherwise it is loaded from
        /// this bundle. The additive pair below follows the same rule.
        /// </summary>
        [AssetBundleName]
        public string sceneLevelBundle;
        /// <summary>
        /// Empty skips the main level step. Together with additiveSceneLevel it decides how many
        /// parts loadingProgress is averaged over.
        /// </summary>
        public string sceneLevel;

        [AssetBundleName]
        public string additiveSceneLevelBundle;
        public string additiveSceneLevel;

        private SceneRes mSceneRes;
        public SceneRes sceneRes { get { return mSceneRes; } set { mSceneRes = value; } }

        /// <summary>
        /// Optional; without it no SceneMap is created. The map is parented under an object found
        /// with sceneMapParentTag, and gets a null parent when the tag is empty or no object has
        /// it.
        /// </summary>
        public SceneMap sceneMapPrefab;
        public string sceneMapParentTag;

        /// <summary>
        /// Runtime map created by SetupSceneMap and destroyed with this scene in OnDestroy.
        /// </summary>
        [NonSerialized]
        public SceneMap sceneMap;

        public bool showGridGizmos;

        /// <summary>
        /// SceneGrid sizes its cells from these bounds when it first builds; later changes do not
        /// resize a built grid.
        /// </summary>
        public Bounds bounds;

        [EditorButton("UpdateBounds")]
        public bool updateBounds;

        /// <summary>
        /// Copies the bounds from the loaded SceneRes, or else loads one through sceneResRef just
        /// to read them. The bounds stay as they were when neither is available.
        /// </summary>
        public void UpdateBounds ()
        {
            if (sceneRes)
            {
                bounds = sceneRes.sceneBounds;
                return;
            }
            var res = sceneResRef.LoadResource();
            if (res)
            {
                bounds = res.sceneBounds;
            }
        }

        /// <summary>
        /// Uses UnityEngine.Object's bool conversion, so it turns false when mSceneRes is null or
        /// its object has been destroyed.
        /// </summary>
        public bool isLoaded { get { return sceneRes; } }
        /// <summary>
        /// Average of the per-level progress values, from 0 to 1; reset to 0 when loading begins
        /// and by UnloadScene.
        /// </summary>
        public float loadingProgress { get; private set; }

        public EventDelegates1<Scene> onLoaded = new EventDelegates1<Scene>();
        public EventDelegates1<Scene> onUnloaded = new EventDelegates1<Scene>();

        /// <summary>
        /// Fallback SceneRes source, used when loading the levels does not yield a new SceneRes,
        /// and released by UnloadScene.
        /// </summary>
        public SceneResRef sceneResRef = new SceneResRef();

        protected virtual void OnAddObject(ISceneObject sceneObject) { }
        protected virtual void OnRemoveObject(ISceneObject sceneObject) { }
        protected virtual void OnLoaded() { }
        protected virtual void OnUnloaded() { }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Rebuckets objects that moved during Update, so radius queries in the next frame see
        /// current cells.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (sceneGrid != null)
            {
                sceneGrid.UpdateGrid();
            }
        }

        /// <summary>
        /// The grid is emptied and dropped here. Afterwards AddObject, RemoveObject and radius
        /// queries work on the container alone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (sceneGrid != null)
            {
                sceneGrid.ClearObjects();
                sceneGrid = null;
            }

            if (sceneMap)
            {
                GameObject.Destroy(sceneMap.gameObject);
                sceneMap = null;
            }
        }

        public virtual SceneMap InstantiateSceneMap()
        {
            if (!sceneMapPrefab)
            {
                return null;
            }
            Transform sceneMapParent = null;
            if (!string.IsNullOrEmpty(sceneMapParentTag))
            {
                var sceneMapParentObj = GameObject.FindGameObjectWithTag(sceneMapParentTag);
                if (sceneMapParentObj)
                {
                    sceneMapParent = sceneMapParentObj.transform;
                }
            }
            return NorneFen.Util.Generic.Instantiate(sceneMapPrefab, sceneMapParent);
        }

        /// <summary>
        /// Creates the map only once, but reapplies bounds and texture from the SceneRes and calls
        /// LoadMap on every call that has both a map and a SceneRes. A SceneRes without a
        /// mapTexture leaves the map's current texture in place.
        /// </summary>
        public virtual void SetupSceneMap()
        {
            if (!sceneMap)
            {
                sceneMap = InstantiateSceneMap();
                if (sceneMap)
                {
                    sceneMap.scene = this;
                }
            }
            if (sceneMap && mSceneRes)
            {
                sceneMap.worldBounds = mSceneRes.sceneBounds;
                if (mSceneRes.mapTexture)
                {
                    sceneMap.mapTexture = mSceneRes.mapTexture;
                }
                sceneMap.LoadMap();
            }
        }

        /// <summary>
        /// Objects are told first and the subclass hook last; null entries are skipped. Objects
        /// added after this point are notified by AddObject instead, since isLoaded is then true.
        /// </summary>
        private void Loaded()
        {
            mTempSceneObjects.Clear();
            mObjectContainer.GetSceneObjects(mTempSceneObjects);
            for (int i = 0; i < mTempSceneObjects.Count; ++i)
            {
                if (mTempSceneObjects[i] == null)
                {
                    continue;
                }
                mTempSceneObjects[i].OnLoadedScene();
            }
            OnLoaded();
        }

        /// <summary>
        /// Mirror of Loaded: it calls OnUnloadedScene on each object the container holds at the
        /// time of the call.
        /// </summary>
        private void Unloaded()
        {
            mTempSceneObjects.Clear();
            mObjectContainer.GetSceneObjects(mTempSceneObjects);
            for (int i = 0; i < mTempSceneObjects.Count; ++i)
            {
                if (mTempSceneObjects[i] == null)
                {
                    continue;
                }
                mTempSceneObjects[i].OnUnloadedScene();
            }
            OnUnloaded();
        }

        /// <summary>
        /// Run it as a coroutine. Both levels are optional. With neither set, loadingProgress stays
        /// 0, no division by progressCount happens, and the scene relies on sceneResRef for its
        /// SceneRes.
        /// </summary>
        public IEnumerator LoadSceneAsync()
        {
            if (isLoaded)
            {
                LogMon.Log("Scene.LoadSceneAsync() : scene (" + templateName + ") already loaded");
                yield break;
            }

            LogMon.Log("Scene.LoadSceneAsync() : Begin scene(" + templateName + ")");

            float sceneProgress = 0;
            float additiveSceneProgress = 0;
            // Number of levels to load, 0 to 2, used to divide the progress sum. Example: with
            // both levels set, the main one done (1) and the additive one at 0.5, loadingProgress
            // is (1 + 0.5) / 2 = 0.75.
            float progressCount = 0;
            if (!string.IsNullOrEmpty(sceneLevel))
            {
                progressCount++;
            }
            if (!string.IsNullOrEmpty(additiveSceneLevel))
            {
                progressCount++;
            }

            loadingProgress = 0;

            if (!string.IsNullOrEmpty(sceneLevel))
            {
                // A negative index makes it load the level. Otherwise the level is treated as
                // present and the current lastLoadedRes is adopted without loading.
                int sceneIndex = UnityUtil.GetAddedScene(sceneLevel);
                if (sceneIndex < 0)
                {
                    // Compared after the load, so only a changed lastLoadedRes is taken as this
                    // level's SceneRes; one left from an earlier load is not picked up.
                    var oldRes = SceneManager.instance.lastLoadedRes;
                    if (string.IsNullOrEmpty(sceneLevelBundle))
                    {
                        // Single mode closes the scenes loaded before it.
                        var asyncOp = Navigation.instance.LoadSceneAsync(sceneLevel, LoadSceneMode.Single);
                        while (!asyncOp.isDone)
                        {
                            yield return null;
                            sceneProgress = asyncOp.progress;
                            loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;
                        }
                    }
                    else
                    {
                        var loadOp = AssetBundleManager.instance.LoadLevelAsync(sceneLevelBundle, sceneLevel, false);
                        // Steps the bundle loader by hand, yielding each of its values to Unity so
                        // this coroutine waits wherever the loader waits.
                        while (loadOp.MoveNext())
                        {
                            yield return loadOp.Current;
                            sceneProgress = loadOp.Progress;
                            loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;
                        }
                    }
                    yield return null;
                    if (oldRes != SceneManager.instance.lastLoadedRes)
                    {
                        mSceneRes = SceneManager.instance.lastLoadedRes;
                    }
                }
                else
                {
                    mSceneRes = SceneManager.instance.lastLoadedRes;
                }
                // Set to 1 outright because the loops can end below 1, or be skipped when the
                // level was already present.
                sceneProgress = 1;
                loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;
                // When an additive level is also set, that level ends up as the active scene,
                // since its SetActiveScene runs later.
                UnityUtil.SetActiveScene(sceneLevel);
            }

            if (!string.IsNullOrEmpty(additiveSceneLevel))
            {
                var oldRes = SceneManager.instance.lastLoadedRes;
                if (string.IsNullOrEmpty(additiveSceneLevelBundle))
                {
                    var asyncOp = Navigation.instance.LoadSceneAsync(additiveSceneLevel, LoadSceneMode.Additive);
                    while (!asyncOp.isDone)
                    {
                        yield return null;
                        additiveSceneProgress = asyncOp.progress;
                        loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;
                    }
                }
                else
                {
                    var loadOp = AssetBundleManager.instance.LoadLevelAsync(additiveSceneLevelBundle, additiveSceneLevel, true);
                    while (loadOp.MoveNext())
                    {
                        yield return loadOp.Current;
                        additiveSceneProgress = loadOp.Progress;
                        loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;
                    }
                }
                UnityUtil.SetActiveScene(additiveSceneLevel);
                yield return null;
                additiveSceneProgress = 1;
                loadingProgress = (sceneProgress + additiveSceneProgress) / progressCount;

                if (oldRes != SceneManager.instance.lastLoadedRes)
                {
                    mSceneRes = SceneManager.instance.lastLoadedRes;
                }
            }

            // Used only when neither level produced a SceneRes and a resource name is set.
            if (!mSceneRes && !string.IsNullOrEmpty(sceneResRef.resourceName))
            {
                mSceneRes = sceneResRef.LoadResource(true);
            }

            // On failure it stops here: isLoaded stays false, no notifications run and onLoaded is
            // not raised, though any levels loaded above stay loaded.
            if (!mSceneRes)
            {
                LogMon.LogError("Scene.LoadSceneAsync () error : load failed (" + templateName + ") !!!");
                yield break;
            }

            // Parents the SceneRes under this scene's transform only when the SceneRes asks for
            // it.
            if (mSceneRes.setAsSceneChild)
            {
                mSceneRes.transform.SetParent(transform);
            }

            mSceneRes.scene = this;

            // Runs after mSceneRes is known, since the map takes its world bounds and texture from
            // it.
            SetupSceneMap();

            // 先通知Scene加载完成
            Loaded();

            // 再通知SceneRes加载完成
            mSceneRes.Loaded();

            // Scene.onLoaded
            onLoaded.Invoke(this);

            // Two more frames pass before the coroutine ends, after onLoaded has already fired.
            yield return null;
            yield return null;

            LogMon.Log("Scene.LoadSceneAsync() : End scene(" + templateName + ")");
        }

        /// <summary>
        /// Removes every tracked object and hands each to UnloadSceneObject, unloads the additive
        /// level, then notifies listeners and releases the SceneRes. The main level is not unloaded
        /// here.
        /// </summary>
        public void UnloadScene()
        {
            LogMon.Log("Scene.UnloadScene() : scene (" + templateName + ")");

            mTempSceneObjects.Clear();
            mObjectContainer.GetSceneObjects(mTempSceneObjects);
            for (int i = 0; i < mTempSceneObjects.Count; ++i)
            {
                var sceneObject = mTempSceneObjects[i];
                // Removed first, so the object's scene reference, grid record and map entry are
                // cleared before it is destroyed or returned to its manager.
                RemoveObject(sceneObject);
                if (!UnloadSceneObject(sceneObject))
                {
                    LogMon.LogWarning("Scene.UnloadScene() warning : scene object (" + sceneObject.gameObject.name + ") is not processed in UnloadSceneObject () !!!");
                }
            }

            if (!string.IsNullOrEmpty(additiveSceneLevel))
            {
                // Started but not awaited; the additive level may still be loaded when this method
                // returns.
                UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(additiveSceneLevel);
            }

            // SceneRes is released after the unload notifications, so isLoaded becomes false and a
            // later LoadSceneAsync loads again.
            Unloaded();

            // Scene.onUnloaded
            onUnloaded.Invoke(this);

            sceneResRef.UnloadResource();
            mSceneRes = null;
            loadingProgress = 0;
        }

        /// <summary>
        /// Override to handle other object kinds, returning true when handled. The default tries
        /// the object as a template instance, then through an ActorBase's templateInstance, and
        /// removes it from its instance manager. Failing that, a SceneObject is destroyed through
        /// ObjectCacheManager; anything else returns false and draws a warning from UnloadScene.
        /// </summary>
        protected virtual bool UnloadSceneObject(ISceneObject sceneObject)
        {
            var templateInstanceBase = sceneObject as ITemplateInstanceBase;
            if (templateInstanceBase == null)
            {
                var actor = sceneObject as ActorBase;
                if (actor)
                {
                    templateInstanceBase = actor.templateInstance;
                }
            }
            if (templateInstanceBase != null && templateInstanceBase.instanceManager != null)
            {
                templateInstanceBase.instanceManager.RemoveInstance(templateInstanceBase, true);
                return true;
            }
            var obj = sceneObject as SceneObject;
            if (obj)
            {
                ObjectCacheManager.Destroy(obj.gameObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds every object added to the scene; the grid and map mirror it, and AddObject uses it
        /// to ignore duplicates. mTempSceneObjects is a reused buffer for Loaded, Unloaded and
        /// UnloadScene.
        /// </summary>
        private SceneObjectContainer mObjectContainer = new SceneObjectContainer();
        private List<ISceneObject> mTempSceneObjects = new List<ISceneObject>();

        protected SceneObjects GetSceneObjects(Type objectType, bool add)
        {
            return mObjectContainer.GetSceneObjects(objectType, add);
        }

        public T GetSceneObject<T>(string objectName) where T : class, ISceneObject
        {
            return mObjectContainer.GetSceneObject<T>(objectName);
        }

        public void GetSceneObjects<T>(List<T> sceneObjects) where T : ISceneObject
        {
            mObjectContainer.GetSceneObjects<T>(sceneObjects);
        }

        public void GetSceneObjects<T>(List<T> sceneObjects, Predicate<T> predicate) where T : ISceneObject
        {
            mObjectContainer.GetSceneObjects<T>(sceneObjects, predicate);
        }

        /// <summary>
        /// The grid narrows the search to cells around the position, and each of those cells is
        /// queried with the same position and radius. The container is used once OnDestroy has
        /// dropped the grid. Results are appended to the given list.
        /// </summary>
        public void GetSceneObjectsInRadius<T>(List<T> sceneObjects, Vector3 position, float radius) where T : ISceneObject
        {
            if (sceneGrid != null)
            {
                sceneGrid.GetSceneObjectsInRadius<T>(sceneObjects, position, radius);
            }
            else
            {
                mObjectContainer.GetSceneObjectsInRadius<T>(sceneObjects, position, radius);
            }
        }

        #region Grid

        /// <summary>
        /// Created with the scene and shown in the inspector. Its bounds come from its scene field,
        /// and with no scene set it builds a single cell.
        /// </summary>
        public SceneGrid sceneGrid = new SceneGrid();

        #endregion Grid

        /// <summary>
        /// Duplicates are ignored. If the scene is already loaded, the object gets OnLoadedScene at
        /// once; otherwise Loaded delivers it later. It joins the map only when a map exists and
        /// its GameObject has an IMapObject component.
        /// </summary>
        public void AddObject(ISceneObject sceneObject)
        {
            if (mObjectContainer.ContainsObject(sceneObject))
            {
                return;
            }
            mObjectContainer.AddObject(sceneObject);
            if (sceneGrid != null)
            {
                sceneGrid.AddObject(sceneObject);
            }

            sceneObject.scene = this;

            if (isLoaded) // 已经加载到Scene,则直接通知Object
            {
                sceneObject.OnLoadedScene();
            }

            if (sceneMap && sceneObject.gameObject)
            {
                var mapObject = UnityUtil.GetComponent<IMapObject>(sceneObject.gameObject);
                if (mapObject != null)
                {
                    sceneMap.AddObject(mapObject);
                }
            }

            OnAddObject(sceneObject);
        }

        /// <summary>
        /// An object not in the container counts as success and nothing else happens. Otherwise the
        /// result is the grid's, which is false when the grid could not find it. The scene
        /// reference is cleared only while it still points here, so an object already moved to
        /// another scene keeps its new scene.
        /// </summary>
        public bool RemoveObject(ISceneObject sceneObject)
        {
            if (!mObjectContainer.RemoveObject(sceneObject))
            {
                return true;
            }
            bool gridResult = true;
            if (sceneGrid != null)
            {
                gridResult = sceneGrid.RemoveObject(sceneObject);
            }

            if (sceneObject.scene == this)
            {
                sceneObject.scene = null;
            }
            if (sceneMap && sceneObject.gameObject)
            {
                var mapObject = UnityUtil.GetComponent<IMapObject>(sceneObject.gameObject);
                if (mapObject != null)
                {
                    sceneMap.RemoveObject(mapObject);
                }
            }
            OnRemoveObject(sceneObject);
            return gridResult;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            if (showGridGizmos)
            {
                sceneGrid.OnDrawGizmosSelected();
            }
        }
    }

    /// <summary>
    /// Serializable, so cellSize and cellColor show in the inspector as part of Scene; the cells
    /// and object records are built at run time.
    /// </summary>
    [Serializable]
    public class SceneGrid
    {
        /// <summary>
        /// Pooled record of one object and the position it was filed under; that stored position,
        /// not the current transform, is used to find its cell later.
        /// </summary>
        public class ObjectInfo
        {
            public static ObjectInfo NewObjectInfo(ISceneObject sceneObject, Vector3 position)
            {
                var retval = ObjectPoolManager.New<ObjectInfo>(int.MaxValue);
                retval.sceneObject = sceneObject;
                retval.position = position;
                return retval;
            }

            /// <summary>
            /// Clears the fields and returns the record to the pool, so it must not be read after
            /// this call.
            /// </summary>
            public void Dispose()
            {
                sceneObject = null;
                position = Vector3.zero;
                ObjectPoolManager.Return(this);
            }

            public ISceneObject sceneObject;
            public Vector3 position;
        }
        public struct Index
        {
            public int x;
            public int z;
        }

        public Scene scene;

        private int mXCount;
        private int mZCount;
        private SceneGridCell[,] mCells;

        /// <summary>
        /// Width and depth of a cell in world units, read when the grid is built.
        /// </summary>
        public int cellSize = 5;
        public Color cellColor = Color.white;
        public Bounds bounds { get { return scene ? scene.bounds : new Bounds(); } }

        private Dictionary<ISceneObject, ObjectInfo> mObjectPositionDict = new Dictionary<ISceneObject, ObjectInfo>();
        private List<ObjectInfo> mObjectPositionList = new List<ObjectInfo>();

        /// <summary>
        /// Builds only once and is called lazily by every lookup. Example: bounds 23 wide and
        /// cellSize 5 give ceil(4.6) = 5 columns covering 25 units; an empty bounds still yields
        /// one cell. Column 0 is centred at bounds.min.x + 2.5, and each cell spans the full bounds
        /// height.
        /// </summary>
        public void BuildGrid()
        {
            if (mCells != null)
            {
                return;
            }

            mXCount = Mathf.Max(1, Mathf.CeilToInt(bounds.size.x / cellSize));
            mZCount = Mathf.Max(1, Mathf.CeilToInt(bounds.size.z / cellSize));
            mCells = new SceneGridCell[mXCount, mZCount];
            var cellBoundsSize = new Vector3(cellSize, bounds.size.y, cellSize);
            for (int x = 0; x < mXCount; ++x)
            {
                for (int z = 0; z < mZCount; ++z)
                {
                    var cellBoundsCenter = new Vector3(bounds.min.x + x * cellSize + cellSize / 2f, bounds.center.y, bounds.min.z + z * cellSize + cellSize / 2f);
                    mCells[x, z] = new SceneGridCell(this, new Bounds(cellBoundsCenter, cellBoundsSize));
                }
            }
        }

        /// <summary>
        /// Drops only the cells, so the next lookup rebuilds them empty from the current bounds and
        /// cellSize; object records are kept.
        /// </summary>
        public void Clear()
        {
            mXCount = 0;
            mZCount = 0;
            mCells = null;
        }

        /// <summary>
        /// No range check: indices outside the grid throw, so pass indices that come from GetIndex.
        /// </summary>
        public SceneGridCell GetCell(int xIndex, int zIndex)
        {
            BuildGrid();

            return mCells[xIndex, zIndex];
        }

        /// <summary>
        /// Clamped, so positions outside the bounds map to edge cells. Example: bounds.min.x 0,
        /// cellSize 5, 5 columns: x 12 gives 2.4 and index 2, x -3 gives 0, x 100 gives 4.
        /// </summary>
        public Index GetIndex(Vector3 position)
        {
            BuildGrid();

            Index index;
            index.x = (int)Mathf.Clamp((position.x - bounds.min.x) / cellSize, 0, mXCount - 1);
            index.z = (int)Mathf.Clamp((position.z - bounds.min.z) / cellSize, 0, mZCount - 1);
            return index;
        }

        public SceneGridCell GetCell(Vector3 position)
        {
            BuildGrid();

            var index = GetIndex(position);

            return GetCell(index.x, index.z);
        }

        public void GetCells(List<SceneGridCell> cells, Vector3 position, float radius)
        {
            BuildGrid();

            // The span used is radius to each side. For example, radius 10 covers 10 units out
            // from position, so nearby cells come from the full radius.
            var min = GetIndex(new Vector3(position.x - radius, position.y, position.z - radius));
            var max = GetIndex(new Vector3(position.x + radius, position.y, position.z + radius));
            // Example: position (12, y, 12), radius 10, bounds.min at 0, cellSize 5: indices run
            // from 0 to 4 on each axis, so 25 cells are added. Cells are appended without clearing
            // the list.
            for (int x = min.x; x <= max.x; ++x)
            {
                for (int z = min.z; z <= max.z; ++z)
                {
                    cells.Add(GetCell(x, z));
                }
            }
        }

        /// <summary>
        /// An already tracked object is logged and its record updated to the current position, then
        /// it is added to the cell for that position, as a new one would be.
        /// </summary>
        public void AddObject(ISceneObject sceneObject)
        {
            BuildGrid();

            if (mObjectPositionDict.ContainsKey(sceneObject))
            {
                LogMon.LogError("SceneGrid.AddObject() error : sceneObject (" + sceneObject.gameObject.name + ") ObjectPosition is alread added !!!", sceneObject.gameObject);
                mObjectPositionDict[sceneObject].position = sceneObject.transform.position;
            }
            else
            {
                var objectPosition = ObjectInfo.NewObjectInfo(sceneObject, sceneObject.transform.position);
                mObjectPositionList.Add(objectPosition);
                mObjectPositionDict.Add(sceneObject, objectPosition);
            }

            var cell = GetCell(sceneObject.transform.position);
            if (cell == null)
            {
                LogMon.LogError("SceneGrid.AddObject() error : can't find position cell (" + sceneObject.transform.position.ToString() + ") !!!", sceneObject.gameObject);
                return;
            }
            cell.AddObject(sceneObject);
        }

        /// <summary>
        /// Looks the cell up from the stored position, where the object was filed, and falls back
        /// to the current transform for an untracked object. The record is disposed before it
        /// leaves the list; the list still finds it because it matches by reference.
        /// </summary>
        public bool RemoveObject(ISceneObject sceneObject)
        {
            BuildGrid();

            var position = sceneObject.transform.position;
            ObjectInfo objectPosition;
            if (!mObjectPositionDict.TryGetValue(sceneObject, out objectPosition))
            {
                LogMon.LogError("SceneGrid.RemoveObject () error : can't find ObjectPosition of sceneObject (" + sceneObject.gameObject.name + ") !!!", sceneObject.gameObject);
            }
            else
            {
                position = objectPosition.position;
            }
            if (objectPosition != null)
            {
                objectPosition.Dispose();
            }

            if (mObjectPositionDict.Remove(sceneObject))
            {
                mObjectPositionList.Remove(objectPosition);
            }

            var cell = GetCell(position);
            if (cell == null)
            {
                LogMon.LogError("SceneGrid.RemoveObject () error : can't find position cell (" + sceneObject.transform.position.ToString() + ") !!!", sceneObject.gameObject);
                return false;
            }
            if (!cell.RemoveObject(sceneObject))
            {
                LogMon.LogWarning("SceneGrid.RemoveObject () warning : can't find sceneObject(" + sceneObject.transform.name + ") in cell (" + sceneObject.transform.position.ToString() + ") !!!", sceneObject.gameObject);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the object and position before Dispose, because Dispose clears them, then empties
        /// both record collections.
        /// </summary>
        public void ClearObjects()
        {
            for (int i = 0; i < mObjectPositionList.Count; ++i)
            {
                var objectPosition = mObjectPositionList[i];
                var sceneObject = objectPosition.sceneObject;
                var position = objectPosition.position;
                objectPosition.Dispose();
                if (sceneObject == null)
                {
                    LogMon.LogError("SceneGrid.RemoveObject () error : sceneObject is null !!!");
                    continue;
                }
                var cell = GetCell(position);
                if (cell == null)
                {
                    LogMon.LogError("SceneGrid.RemoveObject () error : can't find position cell (" + sceneObject.transform.position.ToString() + ") !!!", sceneObject.gameObject);
                    continue;
                }
                if (!cell.RemoveObject(sceneObject))
                {
                    LogMon.LogWarning("SceneGrid.RemoveObject () warning : can't find sceneObject(" + sceneObject.transform.name + ") in cell (" + sceneObject.transform.position.ToString() + ") !!!", sceneObject.gameObject);
                    continue;
                }
            }
            mObjectPositionList.Clear();
            mObjectPositionDict.Clear();
        }

        /// <summary>
        /// Appends to the given list; mTempCells is a reused buffer.
        /// </summary>
        public void GetSceneObjectsInRadius<T>(List<T> sceneObjects, Vector3 position, float radius) where T : ISceneObject
        {
            BuildGrid();

            mTempCells.Clear();
            GetCells(mTempCells, position, radius);
            for (int i = 0; i < mTempCells.Count; ++i)
            {
                mTempCells[i].GetSceneObjectsInRadius<T>(sceneObjects, position, radius);
            }
        }

        /// <summary>
        /// Builds the grid if needed, so selecting the scene in the editor creates cells from its
        /// current bounds.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            BuildGrid();

            for (int x = 0; x < mXCount; ++x)
            {
                for (int z = 0; z < mZCount; ++z)
                {
                    Gizmos.color = cellColor;
                    Gizmos.DrawWireCube(mCells[x, z].bounds.center, mCells[x, z].bounds.size);
                }
            }
        }

        private List<SceneGridCell> mTempCells = new List<SceneGridCell>();

        /// <summary>
        /// Only a change of cell moves the object, and the stored position is updated only then, so
        /// it stays inside the object's current cell. Unity's Vector3 equality also treats nearly
        /// equal positions as unchanged.
        /// </summary>
        public void UpdateGrid()
        {
            for (int i = 0; i < mObjectPositionList.Count; ++i)
            {
                var objectPosition = mObjectPositionList[i];
                var position = objectPosition.sceneObject.transform.position;
                if (objectPosition.position == position)
                {
                    continue;
                }
                var oldCell = GetCell(objectPosition.position);
                var newCell = GetCell(position);
                if (oldCell == newCell)
                {
                    continue;
                }
                oldCell.RemoveObject(objectPosition.sceneObject);
                newCell.AddObject(objectPosition.sceneObject);
                objectPosition.position = position;
            }
        }
    }

    /// <summary>
    /// One grid cell: an object container with the fixed bounds it covers and a link back to its
    /// grid.
    /// </summary>
    public class SceneGridCell : SceneObjectContainer
    {
        public readonly SceneGrid sceneGrid;
        public readonly Bounds bounds;

        public SceneGridCell(SceneGrid sceneGrid, Bounds bounds)
        {
            this.sceneGrid = sceneGrid;
            this.bounds = bounds;
        }
    }
}
