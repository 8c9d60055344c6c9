/*
 * Shows a world area as a minimap: the world X and Z range in worldBounds maps linearly onto this
 * RectTransform's rect, with world Z becoming map Y. AddObject registers an IMapObject, gives it
 * an icon under the map and stores a MapObjectInfo in the object's own dictionary and list.
 * LateUpdate then moves and turns each icon when its object moves, and recentres the whole map on
 * any object marked as pivot. Pointer events turn a screen point into a local map point, then into
 * a world point with a downward raycast for height, and pass both to protected virtual hooks.
 * Objects are grouped by runtime type in pooled MapObjects lists, which go back to the pool on
 * destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NorneFen.UI;

namespace NorneFen.GDK
{
    public class Map : DataContainer, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        #region // Member Variables

        public RawImage textureImage;
        /// <summary>
        /// The X and Z extents map onto the rect's width and height. max.y is the origin of the
        /// height raycast and size.y is its length. A zero size.x or size.z makes the scale methods
        /// divide by zero.
        /// </summary>
        public Bounds worldBounds = new Bounds();
        /// <summary>
        /// When false, all four pointer handlers return at once, so no hooks fire and no pointer
        /// state changes.
        /// </summary>
        public bool processInput = false;

        public TextureRef mapTextureRef;
        /// <summary>
        /// When set, this takes precedence over mapTextureRef in both the mapTexture getter and
        /// LoadMap. Setting it to null falls back to the prefab texture.
        /// </summary>
        Texture mCustomMapTexture;

        IMapObject pivotObject;

        /// <summary>
        /// A flat list of every registered object, walked each LateUpdate. mMapObjectList holds the
        /// same objects grouped by exact runtime type.
        /// </summary>
        private List<IMapObject> mMapObjects = new List<IMapObject>();
        private List<MapObjects> mMapObjectList = new List<MapObjects>();

        public Canvas mapCanvas;
        public Camera mapCamera;

        RectTransform mRectTransform;

        bool mIsPointed = false;
        /// <summary>
        /// Kept between events, so MoveTo can recompute the map and world points under the same
        /// screen point after the map moves.
        /// </summary>
        Vector2 mPointedScreenPosition = Vector2.zero;
        Vector2 mPointedMapPosition = Vector2.zero;
        Vector3 mPointedWorldPosition = Vector3.zero;

        public bool fitAspect = true;
        [Range(0f, 1f)]
        public float fitAspect_MinToMax = 0.5f;
        /// <summary>
        /// The rect size captured in Awake. MakeMapFit always sizes from this, never from the
        /// current size.
        /// </summary>
        private Rect mOriginRect;

        [DataObservable]
        public Texture mapTexture
        {
            get { return mCustomMapTexture ? mCustomMapTexture : mapTextureRef.prefab; }
            set { mCustomMapTexture = value; }
        }

        public RectTransform rectTransform
        {
            get
            {
                // The cast result is cached. It is null when this object has no RectTransform, and
                // every rect-based method would then fail.
                if (!mRectTransform) mRectTransform = transform as RectTransform;
                return mRectTransform;
            }
        }

        public bool isPointed { get { return mIsPointed; } }
        public Vector2 pointedScreenPosition { get { return mPointedScreenPosition; } }
        public Vector2 pointedMapPosition { get { return mPointedMapPosition; } }
        public Vector3 pointedWorldPosition { get { return mPointedWorldPosition; } }

        #endregion

        #region // Method Functions

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnUnloaded()
        {
        }

        protected virtual int GetDepth(Type objectType) { return 0; }

        /// <summary>
        /// Setup runs before the rect is read, so the canvas and camera are known early.
        /// </summary>
        protected virtual void Awake()
        {
            Setup();
            mOriginRect = rectTransform.rect;
            // With both anchors at the centre, sizeDelta equals the real size and localPosition
            // zero means centred in the parent. MoveTo and MakeMapFit rely on this.
            rectTransform.anchorMin = Vector2.one / 2;
            rectTransform.anchorMax = Vector2.one / 2;
            rectTransform.anchoredPosition = Vector2.one / 2;
            rectTransform.sizeDelta = mOriginRect.size;
            rectTransform.localPosition = Vector3.zero;
        }

        protected virtual void Start()
        {
            // Runs again so a canvas reachable only after Awake can still be found. Fields that
            // are already set are kept.
            Setup();
        }

        protected virtual void Update()
        {
        }

        protected virtual void OnDestroy()
        {
            // Each pooled group is emptied before it goes back, so a later GetMapObjects that
            // reuses it starts clean.
            for (int i = 0; i < mMapObjectList.Count; i++) 
            {
                mMapObjectList[i].Clear();
                ObjectPoolManager.Return(mMapObjectList[i]);
            }
            mMapObjectList.Clear();
        }

        public void Setup()
        {
            if (!mapCanvas) mapCanvas = this.GetComponentInParent<Canvas>();
            // The camera is taken only for a ScreenSpaceCamera canvas. For an overlay canvas it
            // stays null, which is what RectTransformUtility expects there.
            if (!mapCamera && mapCanvas && mapCanvas.renderMode == RenderMode.ScreenSpaceCamera) mapCamera = mapCanvas.worldCamera;
        }

        /// <summary>
        /// Map units per world unit on each axis. For example, a 200-wide rect over 400 world units
        /// gives 0.5.
        /// </summary>
        public Vector2 WorldToMapScale()
        {
            return new Vector2(rectTransform.rect.width / worldBounds.size.x, rectTransform.rect.height / worldBounds.size.z);
        }

        public Vector2 MapToWorldScale()
        {
            return new Vector2(worldBounds.size.x / rectTransform.rect.width, worldBounds.size.z / rectTransform.rect.height);
        }

        /// <summary>
        /// InverseLerp clamps to 0..1, so points outside worldBounds stick to the rect edge.
        /// Example: bounds x -100..100 and rect x -50..50 turn world x 50 into t 0.75, which gives
        /// map x 25.
        /// </summary>
        public Vector2 WorldToMap(Vector3 worldPosition)
        {
            return new Vector2(
                Mathf.Lerp(rectTransform.rect.xMin, rectTransform.rect.xMax, Mathf.InverseLerp(worldBounds.min.x, worldBounds.max.x, worldPosition.x)),
                Mathf.Lerp(rectTransform.rect.yMin, rectTransform.rect.yMax, Mathf.InverseLerp(worldBounds.min.z, worldBounds.max.z, worldPosition.z))
                );
        }

        /// <summary>
        /// The inverse of WorldToMap, clamped the same way. Y is 0 unless GetHeight hits something.
        /// </summary>
        public Vector3 MapToWorld(Vector2 mapPosition)
        {
            Vector3 world = new Vector3(
                Mathf.Lerp(worldBounds.min.x, worldBounds.max.x, Mathf.InverseLerp(rectTransform.rect.xMin, rectTransform.rect.xMax, mapPosition.x)),
                0,
                Mathf.Lerp(worldBounds.min.z, worldBounds.max.z, Mathf.InverseLerp(rectTransform.rect.yMin, rectTransform.rect.yMax, mapPosition.y))
                );
            float height = 0;
            if (this.GetHeight(world, out height)) world.y = height;
            return world;
        }

        /// <summary>
        /// Casts straight down from the top of worldBounds for its full height. On a miss, height
        /// keeps the y of the position passed in and the method returns false.
        /// </summary>
        public virtual bool GetHeight(Vector3 position, out float height)
        {
            height = position.y;
            position.y = worldBounds.max.y;
            Ray ray = new Ray(position, Vector3.down);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, worldBounds.size.y))
            {
                height = hit.point.y;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shifts the rect by the negative of the point, so that map point sits at the parent's
        /// centre. An unchanged position returns early. Otherwise the pointer is recomputed,
        /// because the map moved under the stored screen point.
        /// </summary>
        public void MoveTo(Vector2 mapPosition)
        {
            Vector3 localPos = mapPosition;
            if (rectTransform.localPosition == -localPos) return;
            rectTransform.localPosition = -localPos;
            this.UpdatePointerPosition();
        }

        /// <summary>
        /// Objects with no info for this map, such as those added without an icon prefab, are
        /// skipped.
        /// </summary>
        protected virtual void LateUpdate()
        {
            for (int i = 0; i < mMapObjects.Count; i++)
            {
                IMapObject mapObject = mMapObjects[i];
                MapObjectInfo mapInfo = null;
                if (!mapObject.mapInfoDict.TryGetValue(this, out mapInfo)) continue;
                UpdateObject(mapObject, mapInfo);
            }
        }

        public void UpdateObject(IMapObject mapObject, MapObjectInfo mapInfo)
        {
            // Work is done only when the world position changed since the last sync. The icon is a
            // child of the map, so its local position is in rect space.
            if (mapObject.transform.position != mapInfo.lastPosition)
            {
                mapInfo.lastPosition = mapObject.transform.position;
                mapInfo.mapIcon.transform.localPosition = WorldToMap(mapObject.transform.position);
                // A pivot object drags the whole map so that its icon stays centred.
                if (mapObject.isMapPivot) MoveTo(mapInfo.mapIcon.transform.localPosition);
            }

            Vector3 rotation = Vector3.zero;
            // The world yaw is negated, so an object turning clockwise seen from above turns its
            // icon clockwise on screen.
            rotation.z = -mapObject.transform.rotation.eulerAngles.y;
            if (mapObject.rotateMapObject && rotation != mapInfo.lastRotation)
            {
                mapInfo.lastRotation = rotation;
                mapInfo.mapIcon.transform.localRotation = Quaternion.Euler(rotation);
            }
        }

        /// <summary>
        /// The resource is loaded only when no custom texture is set. OnLoaded runs before the
        /// texture is assigned and before the fit, so a subclass can set mapTexture or worldBounds
        /// there and have them used.
        /// </summary>
        public Texture LoadMap()
        {
            if (!mCustomMapTexture) mapTextureRef.LoadResource(false);
            OnLoaded();
            if (textureImage) textureImage.texture = this.mapTexture;
            MakeMapFit();
            return mapTexture;
        }

        /// <summary>
        /// Resizes from mOriginRect so that the rect's aspect matches worldBounds X:Z. Example: an
        /// original 200x100 rect (aspect 2) with a 400x100 world (aspect 4) and a blend of 0.5
        /// gives 300x75, which has aspect 4.
        /// </summary>
        public void MakeMapFit()
        {
            if (!fitAspect) 
            {
                rectTransform.sizeDelta = mOriginRect.size;
                rectTransform.localPosition = Vector3.zero;
                return;
            }

            float worldAspect = worldBounds.size.x / worldBounds.size.z;
            float mapAspect = mOriginRect.width / mOriginRect.height;
            // When the aspects already match exactly, the current size and position are left as
            // they are.
            if (worldAspect == mapAspect) return;

            Vector2 size = mOriginRect.size;
            if (worldAspect > mapAspect) 
            {
                size.x = Mathf.Lerp(mOriginRect.size.x, mOriginRect.size.y * worldAspect, fitAspect_MinToMax);
                size.y = Mathf.Lerp(mOriginRect.size.x / worldAspect, mOriginRect.size.y, fitAspect_MinToMax);
            }
            else 
            {
                size.x = Mathf.Lerp(mOriginRect.size.y * worldAspect, mOriginRect.size.x, fitAspect_MinToMax);
                size.y = Mathf.Lerp(mOriginRect.size.y, mOriginRect.size.x / worldAspect, fitAspect_MinToMax);
            }
            rectTransform.sizeDelta = size;
            rectTransform.localPosition = Vector3.zero;
        }

        public void UnloadMap()
        {
            OnUnloaded();
            // The texture reference is unloaded even when a custom texture was in use.
            mapTextureRef.UnloadResource();
        }

        /// <summary>
        /// Looks up the group whose type matches exactly, with a linear search. When add is true
        /// and no group matches, a pooled group is made and registered. Clear empties an instance
        /// that may come back from the pool still filled.
        /// </summary>
        protected MapObjects GetMapObjects(Type objectType, bool add)
        {
            for (int i = 0; i < mMapObjectList.Count; i++)
            {
                MapObjects mapObjects = mMapObjectList[i];
                if (mapObjects.objectType == objectType) return mapObjects;
            }
            if (add)
            {
                MapObjects mapObjects = ObjectPoolManager.New<MapObjects>(int.MaxValue);
                mapObjects.Clear();
                mapObjects.objectType = objectType;
                mapObjects.depth = GetDepth(objectType);
                mMapObjectList.Add(mapObjects);
                return mapObjects;
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on each call. IsAssignableFrom lets a base type or an interface
        /// collect the groups of every matching concrete type.
        /// </summary>
        public List<T> GetMapObjects<T>() where T : IMapObject
        {
            Type objectType = typeof(T);
            List<T> list = new List<T>();
            for (int i = 0; i < mMapObjectList.Count; i++)
            {
                MapObjects mapObjects = mMapObjectList[i];
                if (objectType.IsAssignableFrom(mapObjects.objectType))
                {
                    for (int j = 0; j < mapObjects.Count; j++)
                    {
                        T mapObject = (T)mapObjects[j];
                        if (mapObject != null) list.Add(mapObject);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Adding an object already in its type group returns early, so OnAddedMap is not called
        /// again. An object with no icon prefab is still listed but gets no info, so LateUpdate
        /// ignores it.
        /// </summary>
        public void AddObject(IMapObject mapObject)
        {
            Type objectType = mapObject.GetType();
            MapObjects mapObjects = GetMapObjects(objectType, true);
            if (mapObjects.Contains(mapObject)) return;
            mapObjects.Add(mapObject);
            mMapObjects.Add(mapObject);
            if (mapObject.mapIconPrefab && !mapObject.mapInfoDict.ContainsKey(this))
            {
                // The icon is parented to the map transform, so UpdateObject can place it with
                // map-space local positions.
                MapIcon mapIcon = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<MapIcon>(mapObject.mapIconPrefab, transform);
                mapIcon.SetupIcon(mapObject, this);
                MapObjectInfo mapInfo = ObjectPoolManager.New<MapObjectInfo>(int.MaxValue);
                mapInfo.Init(this, mapIcon);
                mapObject.mapInfoDict.Add(this, mapInfo);
                mapObject.mapInfoList.Add(mapInfo);
            }
            mapObject.OnAddedMap(this);
        }

        /// <summary>
        /// Tolerates an object that was never added. OnRemovedMap is called whether or not anything
        /// was removed.
        /// </summary>
        public void RemoveObject(IMapObject mapObject)
        {
            Type objectType = mapObject.GetType();
            MapObjects mapObjects = GetMapObjects(objectType, false);
            if (mapObjects != null)
            {
                mapObjects.Remove(mapObject);
                mMapObjects.Remove(mapObject);
            }
            MapObjectInfo mapInfo = null;
            if (mapObject.mapInfoDict.TryGetValue(this, out mapInfo))
            {
                mapObject.mapInfoDict.Remove(this);
                mapObject.mapInfoList.Remove(mapInfo);
                UIManager.Destroy(mapInfo.mapIcon.transform.gameObject);
                ObjectPoolManager.Return(mapInfo);
            }
            mapObject.OnRemovedMap(this);
        }

        public bool UpdatePointerPosition()
        {
            // Returns false when the screen point cannot be projected onto the rect's plane. The
            // world point is still recomputed from whatever map point comes out.
            bool result = RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, mPointedScreenPosition, mapCamera, out mPointedMapPosition);
            mPointedWorldPosition = MapToWorld(mPointedMapPosition);
            return result;
        }

        /// <summary>
        /// Lets code outside the event system, such as a cursor, set the pointed spot.
        /// </summary>
        public void PointScreenPosition(Vector2 screenPosition)
        {
            mPointedScreenPosition = screenPosition;
            UpdatePointerPosition();
        }

        protected virtual void OnPointerDown(Vector2 mapPoint, Vector3 worldPosition)
        {
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!processInput) return;
            // The pointed flag is set before the conversion, so it stays true even when the hook
            // is skipped.
            mIsPointed = true;
            mPointedScreenPosition = eventData.position;
            if (!UpdatePointerPosition()) return;
            if (EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            OnPointerDown(mPointedMapPosition, mPointedWorldPosition);
        }

        protected virtual void OnPointerUp(Vector2 mapPoint, Vector3 worldPosition)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (!processInput) return;
            mIsPointed = false;
            mPointedScreenPosition = eventData.position;
            if (!UpdatePointerPosition()) return;
            OnPointerUp(mPointedMapPosition, mPointedWorldPosition);
        }

        protected virtual void OnPointerClick(Vector2 mapPoint, Vector3 worldPosition)
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!processInput) return;
            mPointedScreenPosition = eventData.position;
            if (!UpdatePointerPosition()) return;
            OnPointerClick(mPointedMapPosition, mPointedWorldPosition);
        }

        protected virtual void OnDrag(Vector2 mapPoint, Vector2 mapDelta, Vector3 worldPosition, Vector3 worldDelta)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!processInput) return;
            // The deltas are measured from the last stored point, which may have been set by
            // MoveTo or an earlier event rather than the previous drag.
            Vector2 oldMapPosition = mPointedMapPosition;
            Vector3 oldWorldPosition = mPointedWorldPosition;
            mPointedScreenPosition = eventData.position;
            if (!UpdatePointerPosition()) return;
            OnDrag(mPointedMapPosition, mPointedMapPosition - oldMapPosition, mPointedWorldPosition, mPointedWorldPosition - oldWorldPosition);
        }

        #endregion

    }

    /// <summary>
    /// The component on each icon instance. SetupIcon stores the object and map, then runs the
    /// OnSetup hook.
    /// </summary>
    public class MapIcon : DataContainer
    {
        [DataObservable]
        public IMapObject mapObject;
        [NonSerialized]
        public Map map;

        [DataObservable]
        public Image image;

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        protected virtual void OnSetup() 
        {
        }

        protected virtual void OnDestroy()
        {
            mapObject = null;
            map = null;
        }

        public void SetupIcon(IMapObject mapObject, Map map)
        {
            this.mapObject = mapObject;
            this.map = map;
            OnSetup();
        }
    }

    /// <summary>
    /// One record per object per map, holding the icon and the last synced pose.
    /// </summary>
    public class MapObjectInfo
    {
        public Map map;
        public MapIcon mapIcon;
        public Vector3 lastPosition;
        public Vector3 lastRotation;

        public MapObjectInfo() { }
        public MapObjectInfo(Map map, MapIcon mapIcon)
        {
            Init(map, mapIcon);
        }

        public void Init(Map map, MapIcon mapIcon)
        {
            this.map = map;
            this.mapIcon = mapIcon;
            // Seeded from the icon's pose, not the object's, so the first LateUpdate usually sees
            // a change and places the icon.
            lastPosition = mapIcon.transform.position;
            lastRotation.z = -mapIcon.transform.eulerAngles.y;
        }
    }

    /// <summary>
    /// A list of objects sharing one runtime type, along with the depth that Map.GetDepth gave for
    /// that type.
    /// </summary>
    public class MapObjects : List<IMapObject>
    {
        public Type objectType;
        public int depth;

        public MapObjects() { }

        public MapObjects(Type objectType, int depth)
        {
            this.objectType = objectType;
            this.depth = depth;
        }
    }

    public static class MapObjectExtension
    {
        /// <summary>
        /// A null map applies the change to icons on every map. The active state is set only when
        /// it differs.
        /// </summary>
        public static void ToggleMapIcon(this IMapObject mapObejct, Map map, bool show)
        {
            for (int i = 0; i < mapObejct.mapInfoList.Count; i++)
            {
                MapObjectInfo mapInfo = mapObejct.mapInfoList[i];
                if (mapInfo == null || !mapInfo.mapIcon) continue;
                if (!map || mapInfo.map == map)
                {
                    if (mapInfo.mapIcon.gameObject.activeSelf != show)
                        mapInfo.mapIcon.gameObject.SetActive(show);
                }
            }
        }

        /// <summary>
        /// Detaches the object from every map it still has info for.
        /// </summary>
        public static void ClearMapInfo(this IMapObject mapObject)
        {
            for (int i = 0; i < mapObject.mapInfoList.Count; i++)
            {
                MapObjectInfo mapInfo = mapObject.mapInfoList[i];
                if (mapInfo == null) continue;
                if (mapInfo.map)
                {
                    // RemoveObject takes this entry out of mapInfoList, so stepping i back checks
                    // the entry that moved into this index.
                    mapInfo.map.RemoveObject(mapObject);
                    i--;
                }
                else
                {
                    // Info whose map is already gone is removed here by hand, from both
                    // mapInfoList and mapInfoDict.
                    mapObject.mapInfoDict.Remove(mapInfo.map);
                    mapObject.mapInfoList.RemoveAt(i);
                    i--;
                    if (mapInfo.mapIcon) UIManager.Destroy(mapInfo.mapIcon.gameObject);
                    ObjectPoolManager.Return(mapInfo);
                }
            }
        }
    }
}
