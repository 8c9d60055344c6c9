/*
 * Loads and unloads Scene template instances, tracks SceneRes components while they exist, and
 * lets scene objects join scenes and be looked up by type and name. SceneManager starts each load
 * as a coroutine and counts loads in flight, so the pre and post hooks fire once per overlapping
 * batch; its create and remove hooks keep the loaded-scene list in step with the base instance
 * manager. SceneObject joins a scene through its scene property, which parents its transform under
 * that scene and calls the scene's AddObject and RemoveObject. SceneObjectContainer groups objects
 * by exact runtime type, and SceneObjects keeps a name index for each group. SceneRes answers
 * height, walkability and random-position queries with a path finder or a downward raycast, and
 * SceneTemplateInstance spawns a template instance at its own placement once its SceneRes has a
 * scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NorneFen;
using UnityEngine.Networking;
using NorneFen.UI;

namespace NorneFen.GDK
{
    #region SCENE_MANAGER

    /////////////////////////////////////////////////////////////////////////////////////////////
    //                                  Data Templates
    /////////////////////////////////////////////////////////////////////////////////////////////

    public class SceneManager : TemplateAndInstanceManager<Scene>
    {
        /// <summary>
        /// Hides the base singleton and casts it with "as", so this is null when the registered
        /// instance is not a SceneManager.
        /// </summary>
        public static new SceneManager instance { get { return TemplateAndInstanceManager<Scene>.instance as SceneManager; } }

        public UnityEngine.Object mapTextureFolder;

        /// <summary>
        /// Holds a template id as text; LoadDefaultSceneAsync parses it with the Guid constructor,
        /// which throws on a malformed string.
        /// </summary>
        [Template(typeof(Scene))]
        public string defaultScene;

        [EditorButton("ClearLightmaps")] public bool clearLightmaps;
        /// <summary>
        /// Editor button action that resets global lighting by emptying the lightmap array and
        /// dropping the light probes.
        /// </summary>
        public void ClearLightmaps()
        {
            LightmapSettings.lightmaps = new LightmapData[0];
            LightmapSettings.lightProbes = null;
        }

        /// <summary>
        /// Scratch list reused by CheckSceneObjects so each check does not allocate; it is cleared
        /// at the start of every check.
        /// </summary>
        private List<ISceneObject> mTempSceneObjects = new List<ISceneObject>();

        [EditorButton("CheckSceneObjects")] public bool checkSceneObjects;
        /// <summary>
        /// Checks only loadedScene, the first loaded instance, and logs each object that is null or
        /// has no scene; it does nothing when no scene is loaded.
        /// </summary>
        public void CheckSceneObjects()
        {
            Scene scene = loadedScene;
            if (!scene)
                return;

            mTempSceneObjects.Clear();
            scene.GetSceneObjects(mTempSceneObjects);
            for (int i = 0; i < mTempSceneObjects.Count; ++i)
            {
                ISceneObject sceneObject = mTempSceneObjects[i];
                if (sceneObject == null)
                {
                    LogMon.LogError("SceneManager.CheckSceneObjects() error : sceneObject is NULL !!!");
                }
                else if (sceneObject.scene == null)
                {
                    LogMon.LogError("SceneManager.CheckSceneObjects() error : scene of sceneObject (" + (sceneObject.gameObject ? sceneObject.gameObject.name : "NULL") + ") is NULL !!!", sceneObject.gameObject);
                }
            }
        }

        [DataSheet] public SceneDataSheet _dataSheet = new SceneDataSheet();

        public override string templateType { get { return "Scene"; } }
        public override TemplateDataSheet<Scene> dataSheet { get { return _dataSheet; } }

        /// <summary>
        /// Changed only by OnCreateInstance and OnRemoveInstance, so it is in creation order and
        /// loadedScene is the oldest instance still present.
        /// </summary>
        private List<Scene> mLoadedScenes = new List<Scene>();
        public List<Scene> loadedScenes { get { return mLoadedScenes; } }

        public Scene loadedScene { get { return mLoadedScenes.Count > 0 ? mLoadedScenes[0] : null; } }

        /// <summary>
        /// SceneRes components add themselves in Awake and remove themselves in OnDestroy during
        /// play, so lastLoadedRes is the most recent one to awake.
        /// </summary>
        [NonSerialized]
        public List<SceneRes> loadedRes = new List<SceneRes>();
        public SceneRes lastLoadedRes { get { if (loadedRes.Count == 0) return null; return loadedRes[loadedRes.Count - 1]; } }

        /// <summary>
        /// Counts load coroutines in flight. With two overlapping loads it goes 0→1→2→1→0, and
        /// OnPreLoadScene runs only on 0→1 and OnPostLoadScene only on 1→0.
        /// </summary>
        private int mLoadingSceneCount = 0;
        [DataObservable] public bool isLoadingScene { get { return mLoadingSceneCount > 0; } }

        /// <summary>
        /// Set to the newest load's instance, so a load started later overwrites it while an
        /// earlier one is still running.
        /// </summary>
        public Scene loadingScene { get; private set; }

        protected virtual void OnPreLoadScene() { }
        protected virtual void OnPostLoadScene() { }

        /// <summary>
        /// Raised once per batch of loads, with the instance whose coroutine brought the count back
        /// to zero.
        /// </summary>
        public static EventDelegates1<Scene> onPostLoadScene = new EventDelegates1<Scene>();

        /// <summary>
        /// Linear search by template id. It returns the first match, which matters after
        /// non-exclusive loads of the same template, and null when nothing matches.
        /// </summary>
        public Scene GetLoadedScene(System.Guid sceneId)
        {
            for (int i = 0; i < mLoadedScenes.Count; ++i)
            {
                if (mLoadedScenes[i] && mLoadedScenes[i].templateId == sceneId)
                    return mLoadedScenes[i];
            }
            return null;
        }

        public bool LoadSceneAsync(System.Guid sceneId)
        {
            return LoadSceneAsync(sceneId, true);
        }

        /// <summary>
        /// Returns false only for an unknown template id; true means the coroutine started, not
        /// that the scene has finished loading.
        /// </summary>
        public bool LoadSceneAsync(System.Guid sceneId, bool exclusive)
        {
            Scene scene = GetTemplate(sceneId);
            if (!scene)
                return false;

            StartCoroutine(ProcessLoadSceneAsync(scene, exclusive));

            return true;
        }

        /// <summary>
        /// Prefers defaultScene, then falls back to the first template prefab; returns false when
        /// neither exists.
        /// </summary>
        public bool LoadDefaultSceneAsync()
        {
            if (!string.IsNullOrEmpty(defaultScene))
                return LoadSceneAsync(new System.Guid(defaultScene));
            else if (templatePrefabs.Count > 0)
                return LoadSceneAsync(templatePrefabs[0].templateId);
            return false;
        }

        private IEnumerator ProcessLoadSceneAsync(Scene scene, bool exclusive)
        {
            // Paired with EndLoadingScene under the same key at the end of the coroutine, so each
            // load opens and closes the loading dialog once.
            DialogManager.instance.StartLoadingScene("LoadScene");

            if (!isLoadingScene)
                OnPreLoadScene();
            mLoadingSceneCount++;

            // Unloads before the new instance is created, so the scene about to load is not swept
            // away with the old ones.
            if (exclusive)
                UnloadAll();

            // Each load gets a fresh instance id; OnCreateInstance records it in mLoadedScenes and
            // parents it under this manager.
            Scene sceneInstance = CreateInstance(scene.templateId, System.Guid.NewGuid());
            loadingScene = sceneInstance;
            yield return sceneInstance.LoadSceneAsync();

            // Waits one more frame after the scene's own load returns, before the post-load hooks
            // can run.
            yield return null;

            // A load started later replaces loadingScene, so it is cleared only when it still
            // holds this instance; otherwise a warning is logged and the newer value stays.
            if (loadingScene != sceneInstance)
                LogMon.LogWarning(string.Format("SceneManager.ProcessLoadSceneAsync() warning : loadinScene({0}) is not same as sceneInstance({1}) !!!", loadingScene ? loadingScene.templateName : "NULL", sceneInstance.templateName));
            else
                loadingScene = null;

            mLoadingSceneCount--;
            if (!isLoadingScene)
            {
                OnPostLoadScene();
                onPostLoadScene.Invoke(sceneInstance);
            }

            DialogManager.instance.EndLoadingScene("LoadScene");
        }

        /// <summary>
        /// Ignores null; the scene unloads its contents first, then RemoveInstance drops it from
        /// the base manager, which runs OnRemoveInstance.
        /// </summary>
        public void UnloadScene(Scene scene)
        {
            if (!scene)
                return;

            scene.UnloadScene();
            RemoveInstance(scene);
        }

        /// <summary>
        /// Calls UnloadScene on every instance that casts to Scene, then ClearInstance drops them
        /// all from the base manager.
        /// </summary>
        public void UnloadAll()
        {
            var scenes = allInstances;
            for (int i = 0; i < scenes.Count; ++i)
            {
                Scene scene = scenes[i] as Scene;
                if (scene)
                    scene.UnloadScene();
            }
            ClearInstance();
        }

        /// <summary>
        /// Records the instance as loaded and parents it under the manager transform.
        /// </summary>
        protected override void OnCreateInstance(Scene inst)
        {
            base.OnCreateInstance(inst);
            mLoadedScenes.Add(inst);
            inst.transform.SetParent(this.transform);
        }

        protected override void OnRemoveInstance(Scene inst)
        {
            base.OnRemoveInstance(inst);
            mLoadedScenes.Remove(inst);
        }
    }

    #endregion // SCENE_MANAGER

    #region SCENE_OBJECT
    /////////////////////////////////////////////////////////////////////////////////////////////
    //                                  Scene Objects
    /////////////////////////////////////////////////////////////////////////////////////////////

    public class SceneObjects : List<ISceneObject>
    {
        /// <summary>
        /// Exact runtime type of the objects in this group; SceneObjectContainer matches queries
        /// against it.
        /// </summary>
        public Type objectType;
        /// <summary>
        /// Name index: only items with a non-empty objectName are in it, and each name may appear
        /// once per group.
        /// </summary>
        private Dictionary<string, ISceneObject> mObjectDict = new Dictionary<string, ISceneObject>();

        public SceneObjects(Type type)
        {
            objectType = type;
        }

        /// <summary>
        /// Hides List.Add, so only calls made through a SceneObjects reference update the name
        /// index. A duplicate name makes Dictionary.Add throw before base.Add, so the item does not
        /// enter the list either.
        /// </summary>
        public new void Add(ISceneObject item)
        {
            if (!string.IsNullOrEmpty(item.objectName))
                mObjectDict.Add(item.objectName, item);

            base.Add(item);
        }

        /// <summary>
        /// Drops the name entry only if it still points at this item, so removing an item never
        /// unindexes another item with the same name.
        /// </summary>
        public new bool Remove(ISceneObject item)
        {
            if (!base.Remove(item))
                return false;

            ISceneObject named;
            if (!string.IsNullOrEmpty(item.objectName) && mObjectDict.TryGetValue(item.objectName, out named) && named == item)
                mObjectDict.Remove(item.objectName);
            return true;
        }

        /// <summary>
        /// Returns null for an unknown name; a null name throws from the dictionary lookup.
        /// </summary>
        public ISceneObject GetByName(string objectName)
        {
            ISceneObject sceneObject;

            return !mObjectDict.TryGetValue(objectName, out sceneObject) ? null : sceneObject;
        }
    }

    /// <summary>
    /// In edit mode it only finds the parent Scene to fill sceneToAdd; during play it joins a
    /// scene.
    /// </summary>
    [ExecuteInEditMode]
    public class SceneObject : DataContainer, ISceneObject, IMapObject
    {
        public string _objectName;
        public string objectName { get { return _objectName; } }

        /// <summary>
        /// Invoked with the object and its previous scene after every change made through the scene
        /// setter.
        /// </summary>
        private EventDelegates2<ISceneObject, Scene> mOnChangeScene = new EventDelegates2<ISceneObject, Scene>();
        public EventDelegates2<ISceneObject, Scene> onChangeScene { get { return mOnChangeScene; } }

        private Scene mScene;
        /// <summary>
        /// Ignored outside play mode. Moving from scene A to B runs A.RemoveObject, parents under
        /// B, runs B.AddObject, then fires the event with A. Setting null removes the object from
        /// its old scene and leaves its transform parent unchanged.
        /// </summary>
        public Scene scene
        {
            get { return mScene; }
            set
            {
                if (!Application.isPlaying)
                    return;
                if (mScene == value)
                    return;

                Scene oldScene = mScene;
                mScene = value;
                mSceneId = mScene ? mScene.templateId : System.Guid.Empty;

                if (oldScene)
                    oldScene.RemoveObject(this);

                if (mScene)
                {
                    transform.SetParent(mScene.transform);
                    mScene.AddObject(this);
                }

                mOnChangeScene.Invoke(this, oldScene);
            }
        }

        private System.Guid mSceneId;
        /// <summary>
        /// The getter prefers the live scene's template id. The setter clears through the scene
        /// property when given Empty; otherwise it assigns mScene directly from the loaded scenes,
        /// which skips reparenting, AddObject and the event. If no loaded scene matches, mScene
        /// becomes null while mSceneId keeps the id.
        /// </summary>
        [DataObservable] public System.Guid sceneId
        {
            get { return scene ? scene.templateId : mSceneId; }
            set
            {
                if (!Application.isPlaying)
                    return;
                if (mSceneId == value)
                    return;

                mSceneId = value;
                if (mSceneId == System.Guid.Empty)
                    scene = null;
                else if (SceneManager.instance)
                    mScene = SceneManager.instance.GetLoadedScene(mSceneId);
                else
                    mScene = null;
            }
        }

        public MapIcon _mapIconPrefab;

        /// <summary>
        /// sceneToAdd is joined in Awake; sceneResToAdd is joined once that SceneRes has a scene,
        /// polled in Start and each Update.
        /// </summary>
        public Scene sceneToAdd;
        public SceneRes sceneResToAdd;

        /// <summary>
        /// Exposed through objectRadius and objectHeight for the map interface.
        /// </summary>
        public float radius = 1.0f;
        public float height = 2.0f;

        public float objectRadius { get { return radius; } }
        public float objectHeight { get { return height; } }

        /// <summary>
        /// Per-map info kept as a dictionary for lookup and a list for iteration; ClearMapInfo runs
        /// on destroy.
        /// </summary>
        private Dictionary<Map, MapObjectInfo> mMapInfoDict = new Dictionary<Map, MapObjectInfo>();
        private List<MapObjectInfo> mMapInfoList = new List<MapObjectInfo>();
        public Dictionary<Map, MapObjectInfo> mapInfoDict { get { return mMapInfoDict; } }
        public List<MapObjectInfo> mapInfoList { get { return mMapInfoList; } }

        public MapIcon mapIconPrefab { get { return _mapIconPrefab; } }
        public virtual bool isMapPivot { get { return false; } }
        public virtual bool rotateMapObject { get { return false; } }
        public virtual void OnAddedMap(Map map) { }
        public virtual void OnRemovedMap(Map map) { }

        /// <summary>
        /// Explicit interface members forward to the component's own gameObject and transform.
        /// </summary>
        GameObject ISceneObject.gameObject { get { return base.gameObject; } }
        Transform ISceneObject.transform { get { return base.transform; } }
        GameObject IMapObject.gameObject { get { return gameObject; } }
        Transform IMapObject.transform { get { return transform; } }
        
        public virtual void OnLoadedScene() { }
        public virtual void OnUnloadedScene() { }

        protected virtual void Awake()
        {
            if (!sceneToAdd && !Application.isPlaying)
                sceneToAdd = GetComponentInParent<Scene>();

            // Runs in Awake so objects with a fixed scene join before any Start or Update.
            if (Application.isPlaying && sceneToAdd)
                scene = sceneToAdd;
        }

        protected virtual void Start()
        {
            if (!sceneToAdd && !Application.isPlaying)
                sceneToAdd = GetComponentInParent<Scene>();

            if (Application.isPlaying && !scene && sceneResToAdd)
                scene = sceneResToAdd.scene;
        }

        /// <summary>
        /// Keeps polling until a scene is set; once scene is non-null the check does nothing. In
        /// edit mode it keeps looking for a parent Scene.
        /// </summary>
        protected virtual void Update()
        {
            if (!sceneToAdd && !Application.isPlaying)
                sceneToAdd = GetComponentInParent<Scene>();

            if (!scene && sceneResToAdd && Application.isPlaying)
                scene = sceneResToAdd.scene;
        }

        protected virtual void OnDestroy()
        {
            this.ClearMapInfo();
        }
    }

    public class SOTeleporter : SceneObject, ITeleporter
    {
        public Scene targetScene;
        public string targetName;

        string ITeleporter.name { get { return base.name; } }

        /// <summary>
        /// Looks for an ITeleportee on the entering collider's object or its children.
        /// </summary>
        protected virtual void OnTriggerEnter(Collider other)
        {
            ITeleportee teleportee = other.gameObject.GetComponentInChildren(typeof(ITeleportee)) as ITeleportee;
            if (teleportee == null)
                return;
            // Skips teleportees that are in no scene or already teleporting, so staying inside the
            // trigger does not restart a teleport.
            if (!teleportee.sceneObject.scene || teleportee.isTeleporting)
                return;

            Teleport(teleportee);
        }

        /// <summary>
        /// Passes the target scene's template id and target name; the result is whatever the
        /// teleportee's Teleport returns.
        /// </summary>
        public bool Teleport(ITeleportee teleportee)
        {
            return teleportee.Teleport(this, targetScene.templateId, targetName);
        }
    }

    public class SOTeleportTarget : SceneObject, ITeleportTarget
    {
        public Bounds targetBounds;
        public Color boundsColor = Color.yellow;

        /// <summary>
        /// Makes up to 100 tries: random local x and z inside targetBounds at min.y, moved to world
        /// space. With no sceneRes the first sample is returned as is; otherwise it takes the first
        /// sample with a height hit, with y snapped to that height. If all tries fail it logs and
        /// returns targetBounds.center as stored.
        /// </summary>
        public Vector3 targetPosition
        {
            get
            {
                for (int i = 0; i < 100; ++i)
                {
                    Vector3 position = new Vector3(UnityEngine.Random.Range(targetBounds.min.x, targetBounds.max.x),
                        targetBounds.min.y,
                        UnityEngine.Random.Range(targetBounds.min.z, targetBounds.max.z));

                    position = transform.TransformPoint(position);

                    if (!scene.sceneRes)
                        return position;

                    float height;
                    if (scene.sceneRes.GetHeight(position, out height))
                    {
                       position.y = height;
                       return position;
                    }
                }

                LogMon.LogError("SOTeleportTarget.get_targetPosition error : can't find targetPosition Scene (" + scene.templateName + "), SOTeleportTarget (" + name + ") !!!");
                return targetBounds.center;
            }
        }

        protected virtual void OnDrawGizmosSelected()
        {      
            Gizmos.color = boundsColor;
            // Draws the bounds at the transformed center, with the size scaled by lossyScale.
            Gizmos.DrawWireCube(transform.TransformPoint(targetBounds.center), Vector3.Scale(transform.lossyScale,targetBounds.size));
        }
    }

    #endregion // SCENE_OBJECT

    #region SCENE_OBJECT_CONTAINER
    
    /// <summary>
    /// Groups objects by exact runtime type: the dictionary gives lookup and the list gives
    /// insertion-order scans. Generic queries visit every group whose type is assignable to T, so
    /// asking for a base type collects all subclasses.
    /// </summary>
    public class SceneObjectContainer
    {
        private Dictionary<Type, SceneObjects> mSceneObjectsDict = new Dictionary<Type, SceneObjects>();
        private List<SceneObjects> mSceneObjectsList = new List<SceneObjects>();

        /// <summary>
        /// With add false a missing group yields null; with add true it is created and stored in
        /// both collections.
        /// </summary>
        public SceneObjects GetSceneObjects(Type objectType, bool add)
        {
            SceneObjects sceneObjects;
            if (!mSceneObjectsDict.TryGetValue(objectType, out sceneObjects))
            {
                if (!add)
                    return null;
                sceneObjects = new SceneObjects(objectType);

                mSceneObjectsDict.Add(objectType, sceneObjects);
                mSceneObjectsList.Add(sceneObjects);
            }
            return sceneObjects;
        }

        /// <summary>
        /// Looks only in the group of the object's exact runtime type.
        /// </summary>
        public bool ContainsObject(ISceneObject sceneObject)
        {
            SceneObjects sceneObjects = GetSceneObjects(sceneObject.GetType(), false);

            return sceneObjects == null ? false : sceneObjects.Contains(sceneObject);
        }

        /// <summary>
        /// Returns the first name match, in group insertion order, among groups assignable to T;
        /// null if none.
        /// </summary>
        public T GetSceneObject<T>(string objectName) where T : class, ISceneObject
        {
            Type objectType = typeof(T);

            for (int i = 0; i < mSceneObjectsList.Count; ++i)
            {
                var sceneObjects = mSceneObjectsList[i];
                if (objectType.IsAssignableFrom(sceneObjects.objectType))
                {
                    ISceneObject so = sceneObjects.GetByName(objectName);
                    if (so != null)
                        return so as T;
                }
            }
            return null;
        }

        public void GetSceneObjects<T>(List<T> sceneObjects) where T : ISceneObject
        {
            GetSceneObjects<T>(sceneObjects, null);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it; a null predicate accepts every
        /// non-null object.
        /// </summary>
        public void GetSceneObjects<T>(List<T> sceneObjects, System.Predicate<T> predicate) where T : ISceneObject
        {
            Type objectType = typeof(T);

            for (int i = 0; i < mSceneObjectsList.Count; ++i)
            {
                var so = mSceneObjectsList[i];
                if (objectType.IsAssignableFrom(so.objectType))
                {
                    for (int j = 0; j < so.Count; ++j)
                    {
                        // The cast holds because this group's type was checked as assignable to T.
                        T sceneObject = (T)so[j];
                        if (sceneObject == null)
                            continue;

                        if (predicate == null || predicate.Invoke(sceneObject))
                            sceneObjects.Add(sceneObject);
                    }
                }
            }
        }

        /// <summary>
        /// Distance is measured between world positions and is inclusive: with radius 5 an object
        /// exactly 5 units away is added.
        /// </summary>
        public void GetSceneObjectsInRadius<T>(List<T> sceneObjects, Vector3 position, float radius) where T : ISceneObject
        {
            Type objectType = typeof(T);

            for (int i = 0; i < mSceneObjectsList.Count; ++i)
            {
                var so = mSceneObjectsList[i];
                if (objectType.IsAssignableFrom(so.objectType))
                {
                    for (int j = 0; j < so.Count; ++j)
                    {
                        T sceneObject = (T)so[j];
                        if (sceneObject == null)
                            continue;

                        if (Vector3.Distance(sceneObject.transform.position, position) <= radius)
                            sceneObjects.Add(sceneObject);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the type group on first use; adding an object already present does nothing.
        /// </summary>
        public void AddObject(ISceneObject sceneObject)
        {
            Type objectType = sceneObject.GetType();
            var sceneObjects = GetSceneObjects(objectType, true);
            if (sceneObjects.Contains(sceneObject))
                return;

            sceneObjects.Add(sceneObject);
        }

        /// <summary>
        /// Returns false when the type group does not exist or does not hold the object.
        /// </summary>
        public bool RemoveObject(ISceneObject sceneObject)
        {
            Type objectType = sceneObject.GetType();
            var sceneObjects = GetSceneObjects(objectType, false);
            return sceneObjects == null ? false : sceneObjects.Remove(sceneObject);
        }

        /// <summary>
        /// Drops every group and name index; the objects themselves are not touched.
        /// </summary>
        public void Clear()
        {
            mSceneObjectsDict.Clear();
            mSceneObjectsList.Clear();
        }
    }

    #endregion // SCENE_OBJECT_CONTAINER

    #region SCENE_TEMPLATE
    /////////////////////////////////////////////////////////////////////////////////////////////
    //                                  Scene Template
    /////////////////////////////////////////////////////////////////////////////////////////////

    [Serializable]
    public class SceneResRef : ResourceRef<SceneRes>
    {
    }

    public class SceneRes : DataContainer, IMapContainer
    {
        private Scene mScene;
        /// <summary>
        /// OnChangeScene runs only when the value actually changes.
        /// </summary>
        public Scene scene
        {
            get { return mScene; }
            set
            {
                if (mScene == value)
                    return;

                mScene = value;
                OnChangeScene();
            }
        }

        public PathFinderBase pathFinder;
        public Bounds sceneBounds;
        /// <summary>
        /// When true and a path finder is set, GetHeight asks the path finder before falling back
        /// to a raycast.
        /// </summary>
        public bool calcHeightWithPathFinder = true;
        public Color boundsColor = Color.yellow;
        public FX.SoundStitch bgmPrefab;
        public bool setAsSceneChild = false;
        public LayerMask terrainLayer;
        public Texture2D mapTexture;
        public MapTextureBaker mapBaker;
        /// <summary>
        /// The map uses the object name and sceneBounds as the map name and area.
        /// </summary>
        string IMapContainer.mapName { get { return name; } }
        Bounds IMapContainer.mapBounds { get { return sceneBounds; } }

        void IMapContainer.SetMapTexture(Texture2D mapTexture)
        {
            this.mapTexture = mapTexture;
        }

        public virtual void OnPreMakeMapTexture() { }
        public virtual void OnPostMakeMapTexture() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnChangeScene() { }

        /// <summary>
        /// With no path finder every position counts as walkable.
        /// </summary>
        public virtual bool IsWalkable(Vector3 position)
        {
            return pathFinder ? pathFinder.IsWalkable(position) : true;
        }

        /// <summary>
        /// With no path finder the requested target is returned unchanged.
        /// </summary>
        public virtual Vector3 GetNearestWalkable(Vector3 from, Vector3 to)
        {
            return pathFinder ? pathFinder.GetNearestWalkable(from, to) : to;
        }

        [EditorButton("CalcBounds")]
        public bool calcBounds;
        [EditorButton("EditorSetup")]
        public bool editorSetup;

        /// <summary>
        /// Dereferences SceneManager.instance without a check, so a SceneManager must exist before
        /// any SceneRes awakes in play mode.
        /// </summary>
        protected virtual void Awake()
        {
            if (Application.isPlaying)
                SceneManager.instance.loadedRes.Add(this);
        }

        protected virtual void Start()
        {
        }

        /// <summary>
        /// Checks the instance because the manager may be destroyed before this component.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (SceneManager.instance && Application.isPlaying)
                SceneManager.instance.loadedRes.Remove(this);
        }
        
        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = boundsColor;
            // Offsets the bounds by position only; rotation and scale are not applied.
            Gizmos.DrawWireCube(transform.position + sceneBounds.center, sceneBounds.size);
        }

        /// <summary>
        /// Runs the OnLoaded hook first, then plays a clone of the background music if the prefab
        /// is valid.
        /// </summary>
        public void Loaded()
        {
            OnLoaded();

            if (bgmPrefab && bgmPrefab.isValid)
                bgmPrefab.PlaySoundClone();
        }

        /// <summary>
        /// Casts from the top of sceneBounds. The path finder gets the point moved to world space,
        /// while the raycast uses it as given, pointing down for sceneBounds.size.y. Example:
        /// center y 5 and size y 10 start the ray at y 10 and cast 10 units. On a miss, height is
        /// the start y and the method returns false.
        /// </summary>
        public virtual bool GetHeight(Vector3 position, out float height)
        {
            position.y = sceneBounds.max.y;

            if (calcHeightWithPathFinder && pathFinder && pathFinder.GetHeight(transform.TransformPoint(position), out height))
                return true;

            height = position.y;

            Ray ray = new Ray(position, Vector3.down);
            RaycastHit hit;
            // A negative mask value means layer 31 is set, as in a mask of every layer; then the
            // raycast uses the default layers instead of the mask.
            if (terrainLayer.value < 0)
            {
                if (Physics.Raycast(ray, out hit, sceneBounds.size.y))
                {
                    height = hit.point.y;
                    return true;
                }
            }
            else if (Physics.Raycast(ray, out hit, sceneBounds.size.y, terrainLayer.value))
            {
                height = hit.point.y;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the height into position only on success; on failure position is left unchanged.
        /// </summary>
        public bool CheckHeight(ref Vector3 position)
        {
            float height;
            if (!GetHeight(position, out height))
                return false;

            position.y = height;
            return true;
        }

        /// <summary>
        /// Up to 50 tries: random local x and z, snapped to a height, then checked for walkability
        /// in local space. Each pick is then moved to world space and checked for accessibility. On
        /// failure it logs and returns the access point position or the bounds center, snapped to a
        /// height when one is found.
        /// </summary>
        public virtual Vector3 GetRandomPosition()
        {
            for (int i = 0; i < 50; ++i)
            {
                Vector3 position = new Vector3(UnityEngine.Random.Range(sceneBounds.min.x, sceneBounds.max.x), sceneBounds.center.y, UnityEngine.Random.Range(sceneBounds.min.z, sceneBounds.max.z));
                if (pathFinder && pathFinder.accessPoint)
                    position.y = pathFinder.accessPoint.position.y;
                
                float height;
                if (!GetHeight(position, out height))
                    continue;
                position.y = height;
                
                if (!IsWalkable(position))
                    continue;

                position = transform.TransformPoint(position);

                if (pathFinder && !pathFinder.IsAccessible(position))
                    continue;

                return position;
            }     

            LogMon.LogWarning("SceneRes.GetRandomPosition() warning : can't find random position !!!");
            Vector3 pos = pathFinder && pathFinder.accessPoint ? pathFinder.accessPoint.position : sceneBounds.center;

            float calcedHeight;             
            if (GetHeight(pos, out calcedHeight))
                pos.y = calcedHeight;

            return pos;
        }

        /// <summary>
        /// onUnitSphere scaled by radius with y zeroed gives a horizontal offset between 0 and
        /// radius. Example: radius 4 and sphere point (0.6, 0.8, 0) give (2.4, 0, 0). After 50
        /// failed tries it returns from unchanged.
        /// </summary>
        public virtual Vector3 GetRandomPosition(Vector3 from, float radius)
        {
            for (int i = 0; i < 50; ++i)
            {
                Vector3 vec = UnityEngine.Random.onUnitSphere;
                vec *= radius;
                vec.y = 0;
                Vector3 position = from + vec;

                if (!IsWalkable(position))
                    continue;

                // A pick needs a height hit; it is then moved to world space and checked for
                // accessibility before it is returned.
                if (!CheckHeight(ref position))
                    continue;

                position = transform.TransformPoint(position);

                if (pathFinder && !pathFinder.IsAccessible(position))
                    continue;

                return position;
            }

            LogMon.LogWarning("SceneRes.GetRandomPosition() warning : can't find random position, from(" + from + ", radius(" + radius + ") !!!");
            return from;
        }
    }

    #endregion // SCENE_TEMPLATE

    #region SCENE_TEMPLATE_INSTANCE

    /////////////////////////////////////////////////////////////////////////////////////////////
    //                                  Scene Template Instance
    /////////////////////////////////////////////////////////////////////////////////////////////

    [ExecuteInEditMode]
    public class SceneTemplateInstance : SceneObject, IDataObserver
    {
        public bool _debug = false;
        /// <summary>
        /// True only when both this flag and the global debug mode are on.
        /// </summary>
        public bool debug { get { return _debug && AppManager.debugMode; } }

        [Template] public Component template;
        /// <summary>
        /// Null when template does not implement ITemplateBase.
        /// </summary>
        public ITemplateBase tempateBase { get { return template as ITemplateBase; } }

        /// <summary>
        /// When set, OnUpdateData looks up the instance manager by this component's instance type
        /// instead of the template's own manager.
        /// </summary>
        public MonoBehaviour guidManagerComponent;
        public ITemplateInstanceManagerBase guidManager { get { return guidManagerComponent as ITemplateInstanceManagerBase; } }

        /// <summary>
        /// A new id is generated each time the component is constructed; as a serialized field the
        /// stored value then takes over.
        /// </summary>
        [Guid]
        public System.Guid instanceId = System.Guid.NewGuid();

        /// <summary>
        /// Data item that supplies a GuidList; it is observed from Start so changes reach
        /// OnUpdateData.
        /// </summary>
        [DataContainer]
        public DataContainer guidContainer;
        [DataContainerItem(typeof(GuidList))]
        public string guidItem;

        public ActorResBase loadedActorRes;

        public SceneRes sceneRes;

        /// <summary>
        /// Placeholder objects destroyed in play-mode Awake.
        /// </summary>
        public List<GameObject> editorObject = new List<GameObject>();
        
        private ITemplateInstanceBase mTemplateInstance = null;
        public ITemplateInstanceBase templateInstance { get { return mTemplateInstance; } }

        private MonoBehaviour mTemplateInstanceBehaviour = null;
        public MonoBehaviour templateInstanceBehaviour { get { return mTemplateInstanceBehaviour; } }

        protected override void Awake()
        {
            base.Awake();
            if (Application.isPlaying)
            {
                if (!sceneRes)
                    sceneRes = GetComponentInParent<SceneRes>();
                // Needs sceneRes resolved first; Update waits on it before spawning.
                ClearEditorObjects();
            }
        }

        protected override void Start()
        {
            // In edit mode it returns before base.Start and does not register an observer.
            if (!Application.isPlaying)
                return;

            base.Start();
            if (guidContainer && !string.IsNullOrEmpty(guidItem))
                guidContainer.RegisterObserver(guidItem, this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (guidContainer && !string.IsNullOrEmpty(guidItem))
                guidContainer.UnregisterObserver(guidItem, this);
        }

        /// <summary>
        /// Waits until its SceneRes has a scene, then spawns once, applies loadedActorRes to an
        /// ActorBase and registers any ISceneObject with the scene. It then disables itself so this
        /// runs only once; base.Update also runs each call.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (Application.isPlaying && sceneRes && sceneRes.scene)
            {
                CreateTemplateInstance();

                if (templateInstanceBehaviour)
                {
                    if (loadedActorRes)
                    {
                        var actor = templateInstanceBehaviour.GetComponent<ActorBase>();
                        if (actor)
                            actor.SetLoaded(loadedActorRes);
                    }

                    var so = templateInstanceBehaviour.GetComponent(typeof(ISceneObject)) as ISceneObject;
                    if (so != null)
                        sceneRes.scene.AddObject(so);
                }

                enabled = false;
            }
        }

        /// <summary>
        /// Ignores null values and non-GuidList data. It uses the template's own manager unless
        /// guidManager is set, in which case exactly one manager of that instance type must exist,
        /// and then requests a network-backed instance.
        /// </summary>
        public virtual void OnUpdateData(IDataContainer container, string dataName, object dataValue, Type dataType)
        {
            if (dataValue == null)
                return;

            if (dataType != typeof(GuidList))
                return;

            var guidPair = (GuidList)dataValue;
            ITemplateInstanceManagerBase manager = null;
            if (guidManager == null)
            {
                if (!template)
                    return;

                manager = tempateBase.templateManager.instanceManager;
            }
            else
            {
                var managerList = TemplateGlobalManager.FindInstanceManager(guidManager.instanceType);
                if (managerList.Count == 0)
                {
                    LogMon.LogError("SceneTemplateInstace.OnUpdateData() error : can't find instance manager (" + guidManager.instanceType + ") !!!");
                    return;
                }

                if (managerList.Count > 1)
                {
                    LogMon.LogError("SceneTemplateInstace.OnUpdateData() error : manager is more than one, ambiguous on (" + guidManager.instanceType + ") !!!");
                    return;
                }

                manager = managerList[0];
            }

            CreateTemplateInstance(manager, guidPair, true);
        }

        public void ClearEditorObjects()
        {
            for (int i = 0; i < editorObject.Count; ++i)
            {
                if (!editorObject[i])
                    continue;
                Destroy(editorObject[i]);
            }
            editorObject.Clear();
        }

        /// <summary>
        /// Does nothing without a template. The pair is (instanceId, templateId), which the
        /// overload passes as (templateId, instanceId) to _CreateInstance.
        /// </summary>
        public void CreateTemplateInstance()
        {
            if (tempateBase == null)
                return;
            
            CreateTemplateInstance(tempateBase.templateManager.instanceManager, new GuidList(instanceId, tempateBase.templateId), false);
        }

        /// <summary>
        /// Ignores a null manager. It removes any earlier instance first, then places the new one
        /// under the same parent with this object's local position, scale and rotation, so it takes
        /// the placeholder's spot.
        /// </summary>
        public void CreateTemplateInstance(ITemplateInstanceManagerBase manager, GuidList guidPair, bool requestNetworkData)
        {
            if (manager == null)
                return;

            ClearTemplateInstance();
            if (requestNetworkData)
                mTemplateInstance = manager.GetOrRequestNetworkInstance(guidPair);
            else
                mTemplateInstance = manager._CreateInstance(guidPair.guid2, guidPair.guid1);

            mTemplateInstanceBehaviour = mTemplateInstance as MonoBehaviour;
            if (mTemplateInstanceBehaviour)
            {
                mTemplateInstanceBehaviour.transform.SetParent(this.transform.parent);
                mTemplateInstanceBehaviour.transform.localPosition = this.transform.localPosition;
                mTemplateInstanceBehaviour.transform.localScale = this.transform.localScale;
                mTemplateInstanceBehaviour.transform.localRotation = this.transform.localRotation;
            }
        }

        /// <summary>
        /// Removes the instance through its own manager and drops both references; it does nothing
        /// when there is no instance.
        /// </summary>
        public void ClearTemplateInstance()
        {
            if (mTemplateInstance != null)
            {
                mTemplateInstance.instanceManager.RemoveInstance(mTemplateInstance, true);
                mTemplateInstance = null;
                mTemplateInstanceBehaviour = null;
            }
        }
    }
    #endregion // SCENE_TEMPLATE_INSTANCE
}
