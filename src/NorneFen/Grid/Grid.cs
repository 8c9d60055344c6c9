/*
 * Lays out GridItem views in rows and columns relative to a hidden template. When an orthographic
 * item camera is set, it scrolls that camera and keeps only the items whose cells fall inside a
 * one-item margin around the view. Per-cell GridItemData lives in a two-dimensional array built by
 * InitData. AddItem creates views and optional GridItemBack backgrounds from an object cache, and
 * UpdateList, called from LateUpdate each frame, destroys views that scroll out and creates newly
 * visible ones. The expected order is SetupSize, then InitList, and ClearList before any resize,
 * because changing rows or columns throws once the list is initialized. Paging, drag-to-swap of
 * cells and "mover" items indexed per cell sit on top of this.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace NorneFen.Grid {
  public class Grid : DataContainer, DragCameraPad.IDragMover {

    /// <summary>
    /// SetupSize reads these modes: -1 derives the count from how many whole items fit in the
    /// viewport, 0 derives it from size and the other dimension, and a positive value is used as
    /// is.
    /// </summary>
    public const int FIT_TO_VIEWPORT = -1;
    public const int FLEXIBLE = 0;

    /// <summary>
    /// Chooses which edge or corner of the item block stays at the template's original position;
    /// ApplyPivot, MoveToStart and CalcWorldBounds all branch on it.
    /// </summary>
    public enum Pivot : int { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public GridItem itemTemplate;
    public GridItemBack backTemplate;

    private Canvas mItemCanvas = null;
    [SerializeField] private Camera _itemCamera = null;
    private GridCamera mGridCamera = null;

    [SerializeField] private RectTransform _viewport = null;
    private Canvas mViewportCanvas = null;

    public bool _debug = false;

    [Header("rows & columns : -1 (fit to viewport), 0 (flexible), > 0 (fixed)")]
    public int _rows = FLEXIBLE;
    public int _columns = FIT_TO_VIEWPORT;
    /// <summary>
    /// Actual row and column counts used by every loop, array and bounds calculation; _rows and
    /// _columns are only the modes SetupSize turns into these.
    /// </summary>
    [HideInInspector, SerializeField] private int mRows = 10;
    [SerializeField, HideInInspector] private int mColumns = 10;
    public ScrollRect scrollRect = null;
    public Slider verticalSlider = null;
    public Slider horizontalSlider = null;

    private bool mIgnoreInput = false;

    public Vector2 iTweenTime = new Vector2(0.5f, 0.5f);
    public iTween.EaseType iTweenEaseType = iTween.EaseType.easeInOutSine;

    [DataSerializable]
    public bool noClipping = false;
    [DataSerializable]
    public bool itemDraggable = false;
    [DataSerializable]
    public bool dragFree = false;
    [DataSerializable]
    public bool dragReplacable = false;
    [DataSerializable]
    public bool dropReplacable = false;
    [DataSerializable]
    public bool dragInList = false;

    /// <summary>
    /// Number of data entries requested through SetupSize; it can exceed rows * columns, which is
    /// why itemCount takes the minimum.
    /// </summary>
    private int mSize = 0;

    public bool scrollOnlyPad = false;
    public bool useFixedBounds = false;
    public Bounds fixedBounds;

    public DragCameraPad dragPad;

    /// <summary>
    /// Live item views; in clipped mode UpdateList removes entries that leave mVisibleItemRect and
    /// AddItem appends new ones.
    /// </summary>
    protected List<GridItem> mVisibleItems = new List<GridItem>();
    /// <summary>
    /// Backs deactivated when their item is clipped; AddItem takes from here before instantiating a
    /// new back.
    /// </summary>
    protected List<GridItemBack> mSpareBacks = new List<GridItemBack>();

    protected List<GridItem> mMovers = new List<GridItem>();
    /// <summary>
    /// Movers grouped by cell, keyed with MakeULong(row, column); SpawnMover, MoverMoved and
    /// RemoveMover keep it in step with mMovers.
    /// </summary>
    protected Dictionary<ulong, List<GridItem>> mMoverDict = new Dictionary<ulong, List<GridItem>>();

    public Pivot pivot = Pivot.TopLeft;
    /// <summary>
    /// Local z given to backs in InitItemBack, separating them in depth from the items placed over
    /// the same cell.
    /// </summary>
    public float backZ = 0.1f;
    /// <summary>
    /// World bounds of every cell, padded up to the viewport size; UpdateBounds sets it and the
    /// selection gizmo draws it.
    /// </summary>
    private Bounds mItemWorldBounds;
    /// <summary>
    /// Local box that InitList resets to the template position with zero size and that each AddItem
    /// grows by the new item's position.
    /// </summary>
    private Bounds mGridBounds;

    /// <summary>
    /// Range the camera centre can reach, found in UpdateBounds by clamping the camera at the first
    /// and the last cell; sliders and cameraScroll are normalized against it.
    /// </summary>
    private Bounds mScrollWorldBounds;

    /// <summary>
    /// Camera view expressed in the template parent's local units; mVisibleItemRect is the same
    /// rect grown by one item on every side and is the clipping test for items.
    /// </summary>
    protected Rect mCameraItemRect;
    protected Rect mVisibleItemRect;
    private Vector2 mWorldViewportSize;

    public Vector2 itemSize {
      get {
        return itemTemplate.rectTransform.rect.size;
      }
    }
    /// <summary>
    /// Normalizes the camera position against mScrollWorldBounds. With an x range of 0 to 10 and
    /// the camera at x 2.5, x gives (10 - 2.5) / 10 = 0.75; y gives 1 at the top of the range and 0
    /// at the bottom.
    /// </summary>
    public Vector2 cameraScroll {
      get {
        return new Vector2((mScrollWorldBounds.max.x - mCameraWorldPosition.x) / (mScrollWorldBounds.max.x - mScrollWorldBounds.min.x),
            1.0F - (mScrollWorldBounds.max.y - mCameraWorldPosition.y) / (mScrollWorldBounds.max.y - mScrollWorldBounds.min.y));
      }
    }

    protected Camera mCamera = null;
    protected Transform mCameraTransform = null;

    protected GridItemData[,] mDataArray = null;
    protected GridItemBack[,] mBackArray = null;

    /// <summary>
    /// World-space size of one screen pixel on each axis, used by CalcScreenPoint.
    /// </summary>
    protected Vector2 mScreenToWorld;
    /// <summary>
    /// Fractional counts of rows and columns the camera shows at once; itemsInPage, paging and
    /// page-based scrolling use them.
    /// </summary>
    protected float mRowsInPage, mColumnsInPage;

    private bool mListInitialized = false;
    [DataObservable]
    public bool listInitialized {
      get { return mListInitialized; } set {
        this.CheckUpdateData("listInitialized", ref mListInitialized, value);
      }
    }

    private bool mInitialized = false;
    public bool initialized { get { return mInitialized; } }
    private bool mForceUpdate = false;
    private Vector3 mCameraWorldPosition;

    private Vector3 mTemplatePosition;
    protected Transform mTemplateTransform;
    protected Transform mBackTemplateTransform;

    private Rect mItemTemplateRect;

    protected bool mConstraintScroll = false;
    public bool constraintScroll { get { return mConstraintScroll; } }

    private Rect mViewportRect;
    private Vector3 mViewportScale;

    [System.NonSerialized]
    public Vector2 scrollRowRange = Vector2.zero;
    [System.NonSerialized]
    public Vector2 scrollColRange = Vector2.zero;

    /// <summary>
    /// Row goes in the high 32 bits and column in the low 32; casting the column to uint keeps a
    /// negative column from sign-extending into the row bits. (2, 3) becomes 0x0000000200000003.
    /// </summary>
    public static ulong MakeULong(int h, int l) {
      return ((ulong)h << 32) | (uint)l;
    }

    /// <summary>
    /// Called at the end of MoverMoved, once the mover is already listed under its new cell.
    /// </summary>
    public virtual void OnMoverMoved(GridItem mover, int prevRow, int prevColumn) {
    }

    /// <summary>
    /// InitList calls this before any item is added and OnPostInitList after the first UpdateList,
    /// so subclasses can prepare data and then react to the first visible items.
    /// </summary>
    protected virtual void OnPreInitList() {
    }
    protected virtual void OnPostInitList() {
    }
    /// <summary>
    /// Factory used by InitData for every cell and by SpawnMover, letting subclasses supply their
    /// own data type.
    /// </summary>
    protected virtual GridItemData NewGridItemData() {
      return new GridItemData();
    }

    public Canvas itemCanvas {
      get {
        // Looked up once from the template's parent chain and cached; items are instantiated onto
        // the canvas found here.
        if (!mItemCanvas) {
          mItemCanvas = itemTemplate.GetComponentInParent<Canvas>();
        }
        return mItemCanvas;
      }
    }
    public Camera itemCamera {
      get {
        return _itemCamera;
      }
      // Assigning the same camera does nothing; a different one re-runs SetupCamera and then
      // RefreshCameraInfo so the camera-derived sizes match the new camera.
      set {
        if (_itemCamera == value)
          return;
        _itemCamera = value;
        OnChangeItemCamera();
      }
    }
    public GridCamera gridCamera { get { return mGridCamera; } }

    public RectTransform viewport {
      get {
        return _viewport;
      }
      set {
        if (_viewport == value)
          return;
        _viewport = value;
        OnChangeViewport();
      }
    }
    public Canvas viewportCanvas {
      get {
        // Cached after the first lookup; _SetupGrid and OnChangeViewport clear the cache so a
        // changed viewport is looked up again.
        if (!mViewportCanvas && viewport) {
          mViewportCanvas = viewport.GetComponentInParent<Canvas>();
        }
        return mViewportCanvas;
      }
    }
    /// <summary>
    /// Logging needs both this component's flag and the global AppManager.debugMode.
    /// </summary>
    public bool debug { get { return _debug && AppManager.debugMode; } }

    /// <summary>
    /// The flag is pushed to GridCamera only at assignment, and SetupCamera does not copy it, so it
    /// reaches a camera only if one is set up when this is assigned.
    /// </summary>
    public bool ignoreInput {
      get { return mIgnoreInput; } set {
        mIgnoreInput = value;
        if (gridCamera) {
          gridCamera.ignoreInput = mIgnoreInput;
        }
      }
    }

    /// <summary>
    /// InitList sets these: with a camera, a dimension is pageable when it has more cells than fit
    /// in the view; without one, when its mode is fit-to-viewport.
    /// </summary>
    private bool mRowPageable = false, mColumnPageable = false;
    public bool rowPageable { get { return mRowPageable; } }
    public bool columnPageable { get { return mColumnPageable; } }

    private int mCurrentPage = 1;
    /// <summary>currentPage >= 1</summary>
    [DataObservable]
    public int currentPage {
      get { return mCurrentPage; }
      // Clamps only to a minimum of 1 (OnClickNextPage applies the maxPage limit) and moves the
      // view only after Init has run.
      set {
        value = Mathf.Max(value, 1);
        if (mCurrentPage == value)
          return;
        mCurrentPage = value;
        this.UpdateData("currentPage", currentPage);
        if (initialized)
          OnChangePage();
      }
    }

    private int mMaxPage = 0;
    [DataObservable]
    public virtual int maxPage {
      get { return mMaxPage; }
    }

    [DataObservable]
    public virtual string displayPage {
      // "N0" prints whole numbers with the culture's group separator, so page 3 of 1200 shows as
      // "3 / 1,200" in an en-US culture.
      get { return currentPage.ToString("N0") + " / " + mMaxPage.ToString("N0"); }
    }

    [DataFunction]
    public void OnClickNextPage() {
      // Before InitList mMaxPage is 0, so Min gives 0 and the setter raises it to page 1.
      currentPage = Mathf.Min(mMaxPage, currentPage + 1);
      this.UpdateData("displayPage", this.displayPage);
    }
    [DataFunction]
    public void OnClickPrevPage() {
      currentPage = Mathf.Max(1, currentPage - 1);
      this.UpdateData("displayPage", this.displayPage);
    }

    [DataSerializable]
    public int rows {
      get { return mRows; }
      // The count can change only while the list is not initialized; the value and the
      // force-update flag are stored before that check, so the exception comes after the change
      // has taken effect.
      set {
        if (mRows == value)
          return;
        mRows = value;
        mForceUpdate = true;
        if (listInitialized) {
          throw new Exception("Grid.rows error : already initialized !!!");
        }
      }
    }

    [DataSerializable]
    public int columns {
      get { return mColumns; }
      // Same rule as rows: any change after InitList throws, so ClearList must run first.
      set {
        if (mColumns == value)
          return;
        mColumns = value;
        mForceUpdate = true;
        if (listInitialized) {
          throw new Exception("Grid.rows error : already initialized !!!");
        }
      }
    }

    /// <summary>
    /// Cells that actually carry data: a 3 x 4 grid with size 10 gives 10, and with size 20 gives
    /// 12.
    /// </summary>
    public int itemCount {
      get {
        return Mathf.Min(size, rows * columns);
      }
    }
    public int size { get { return mSize; } }

    public Bounds itemWorldBounds { get { return mItemWorldBounds; } }
    public Bounds gridBounds { get { return mGridBounds; } }
    public Bounds scrollWorldBounds {
      get { return mScrollWorldBounds; }
    }
    public Rect cameraItemRect { get { return mCameraItemRect; } }
    public Vector2 worldViewportSize { get { return mWorldViewportSize; } }

    public GridItemData[,] dataArray { get { return mDataArray; } }

    public int visibleRows { get; protected set; }
    public int visibleColumns { get; protected set; }
    public int visibleSlots { get { return visibleRows * visibleColumns; } }
    /// <summary>
    /// Each fractional count is truncated first, so 3.7 rows by 4.2 columns gives 3 * 4 = 12.
    /// </summary>
    public int itemsInPage { get { return (int)mRowsInPage * (int)mColumnsInPage; } }

    public bool isDestroying { get; private set; }
    public bool isInCache { get; private set; }
    /// <summary>
    /// Set only when the object is being destroyed and also sits in the cache; most public entry
    /// points return early on it.
    /// </summary>
    public bool isCleared { get { return isDestroying && isInCache; } }

    public void SetupGrid() {
      _SetupGrid(true);
    }
    /// <summary>
    /// With no viewport, it takes the item canvas's RectTransform or this object's own. Assigning
    /// the viewport goes through the property, which runs OnChangeViewport and so a nested
    /// _SetupGrid before this call continues. The viewport canvas cache is cleared before camera
    /// and canvas setup so both see the current viewport.
    /// </summary>
    public void _SetupGrid(bool force) {
      if (!viewport) {
        if (itemCanvas) {
          viewport = itemCanvas.GetComponent<RectTransform>();
        } else {
          viewport = GetComponent<RectTransform>();
        }
      }
      mViewportCanvas = null;
      SetupCamera();
      SetupCanvas();
    }

    public int testSize = 20;
    /// <summary>
    /// Rebuilds the list with testSize entries in the ClearList, SetupSize, InitList order that the
    /// rows and columns setters require.
    /// </summary>
    public void TestGrid() {
      ClearList();
      SetupSize(testSize);
      InitList();
    }

    #region Methods
    /// <summary>
    /// Runs once per component. The template is hidden because visible items are clones of it, and
    /// its local position is kept as the base that ApplyPivot offsets from.
    /// </summary>
    protected virtual void Init() {
      if (mInitialized)
      {
        return;
      }
      mInitialized = true;

      if (!itemTemplate)
      {
        throw new Exception("Item Template can't be null !!!");
      }
      _SetupGrid(false);
      // Baseline that LateUpdate compares against to detect a template resize.
      mItemTemplateRect = itemTemplate.rectTransform.rect;

      itemTemplate.gameObject.SetActive(false);
      mTemplateTransform = itemTemplate.transform;
      mTemplatePosition = mTemplateTransform.localPosition;

      if (backTemplate != null) {
        backTemplate.gameObject.SetActive(false);
        mBackTemplateTransform = backTemplate.transform;
      }
    }

    protected virtual void Awake() {
      Init();
    }

    protected virtual void Start() {
    }

    /// <summary>
    /// Registering with the drag pad routes pad drags to OnMovePad; OnDisable undoes it so a
    /// disabled grid no longer scrolls.
    /// </summary>
    protected virtual void OnEnable () {
      if (dragPad)
        dragPad.RegisterMover(this);
    }
    protected virtual void OnDisable () {
      if (dragPad)
        dragPad.UnregisterMover (this);
    }
    /// <summary>
    /// Together with OnReturnToCache this makes isCleared true, which turns later refresh and setup
    /// calls into no-ops.
    /// </summary>
    protected virtual void OnDestroy() {
      isDestroying = true;
    }
    /// <summary>
    /// Reset when the object comes back out of the cache, so isCleared is false again and the grid
    /// works normally.
    /// </summary>
    protected virtual void InstantiateFromCache() {
      isDestroying = false;
      isInCache = false;
    }
    protected virtual void OnReturnToCache() {
      isInCache = true;
    }

    /// <summary>
    /// Without an item camera, a page change rebuilds the grid. With one, it scrolls the camera
    /// instead.
    /// </summary>
    protected virtual void OnChangePage() {
      if (isCleared)
        return;
      if (!itemCamera) {
        RefreshGrid(true);
      } else {
        // Paging works along one axis only. With 4.0 rows in view and page 2, the camera targets
        // row 4 * 1.5 = 6, between rows 4 and 8.
        if (mRowPageable && mColumnPageable) {
          LogMon.LogError("Grid.set_currentPage error : row/column are both pageable !!!", this);
          return;
        }
        // The -0.5 on the 1-based page aims the camera at the middle of the page's span rather
        // than at its first row or column.
        if (mRowPageable)
          MoveToItem(mRowsInPage * (currentPage - 0.5F), 0.0F, true);
        else
          MoveToItem(0.0F, mColumnsInPage * (currentPage - 0.5F), true);
      }
    }

    /// <summary>
    /// Recomputes the camera-derived sizes in the template parent's local units and refreshes the
    /// scroll bounds.
    /// </summary>
    public void RefreshCameraInfo() {
      if (isCleared)
        return;
      if (itemCamera) {
        // orthographicSize is half the view height in world units, so dividing by the parent's y
        // scale and doubling gives the local height. With size 5 and scale 0.01, the height is
        // 1000; with items 100 high, mRowsInPage is 10 and visibleRows is 12.
        mCameraItemRect.height = mTemplateTransform.parent.lossyScale.y == 0 ? 0 : itemCamera.orthographicSize / mTemplateTransform.parent.lossyScale.y * 2;
        mCameraItemRect.width = mCameraItemRect.height * itemCamera.aspect;
        mCameraItemRect.center = mTemplateTransform.parent.InverseTransformPoint(mCameraTransform.position);
        mCameraWorldPosition = mCameraTransform.position;
        mRowsInPage = mCameraItemRect.height / itemSize.y;
        mColumnsInPage = mCameraItemRect.width / itemSize.x;
        // The extra 2 allows one partial row or column at each side, matching the one-item margin
        // added to mVisibleItemRect below.
        visibleRows = Mathf.Max(0, (int)mRowsInPage + 2);
        visibleColumns = Mathf.Max(0, (int)mColumnsInPage + 2);

        // Difference between the world points of screen pixels (0,0) and (1,1), giving the world
        // size of one pixel.
        Vector3 originWorld = itemCamera.ScreenToWorldPoint(Vector3.zero);
        Vector3 cellWorld = itemCamera.ScreenToWorldPoint(new Vector3(1.0F, 1.0F, 0.0F));
        mScreenToWorld = cellWorld - originWorld;

        // The viewport size passed through the template parent's TransformVector; CalcWorldBounds
        // uses it to pad grids smaller than the view.
        mWorldViewportSize = mTemplateTransform.parent.TransformVector(viewport.rect.size);

        mVisibleItemRect = mCameraItemRect;
        mVisibleItemRect.width += itemSize.x * 2F;
        mVisibleItemRect.height += itemSize.y * 2F;
        mVisibleItemRect.x -= itemSize.x;
        mVisibleItemRect.y -= itemSize.y;

        // Scroll bounds exist only for a GridCamera, since UpdateBounds clamps through it.
        if (gridCamera) {
          UpdateBounds();
        }
      }

      if (debug) {
        LogMon.Log("Grid.RefreshCameraInfo() : ItemRect (" + mCameraItemRect.ToString() + "),ItemSize (" + itemSize.ToString() + "),VisibleItems (" + visibleRows.ToString() + "," + visibleColumns.ToString() + "),ScreenToWorld (" + mScreenToWorld.ToString() + ")");
      }
    }

    /// <summary>
    /// x is the first and y the last row or column of the allowed block. The flag makes
    /// UpdateBounds apply these limits again after later refreshes. Uses gridCamera without a
    /// check, so an item camera must be set up.
    /// </summary>
    public void SetConstraintScroll(Vector2 rangeRow, Vector2 rangeCol) {
      mConstraintScroll = true;

      scrollRowRange = rangeRow;
      scrollColRange = rangeCol;

      gridCamera.bounds = CalcWorldBounds(scrollRowRange.x, scrollColRange.x, scrollRowRange.y, scrollColRange.y);
      gridCamera.ConstrainToBounds(true);

    }
    /// <summary>
    /// Recomputes bounds without the constraint, so the camera can reach every cell again.
    /// </summary>
    public void ResetConstraintScroll() {
      mConstraintScroll = false;
      UpdateBounds();
    }

    /// <summary>
    /// Makes sure the item camera has GridCamera and ViewportCamera, adding them if missing, and
    /// points the ViewportCamera at this viewport. With no camera, the cached references are
    /// cleared.
    /// </summary>
    private void SetupCamera() {
      if (isCleared)
        return;
      if (itemCamera) {
        mCameraTransform = itemCamera.transform;
        mGridCamera = itemCamera.GetComponent<GridCamera>();
        if (!mGridCamera) {
          mGridCamera = itemCamera.gameObject.AddComponent<GridCamera>();
        }
        var viewportCamera = itemCamera.GetComponent<ViewportCamera>();
        if (!viewportCamera) {
          viewportCamera = itemCamera.gameObject.AddComponent<ViewportCamera>();
        }
        viewportCamera.viewport = viewport;
      } else {
        mGridCamera = null;
        mCameraTransform = null;
      }
    }

    /// <summary>
    /// The viewport rect and scale stored here are what LateUpdate compares against to detect
    /// viewport changes.
    /// </summary>
    private void SetupCanvas() {
      if (isCleared)
        return;
      if (viewport) {
        mViewportRect = viewport.rect;
        mViewportScale = viewport.lossyScale;
      }
      // When items render on their own canvas, that canvas is scaled, positioned and sized to sit
      // exactly over the viewport.
      if (itemCanvas && viewportCanvas && itemCanvas != viewportCanvas) {
        if (itemCanvas.transform.parent) {
          itemCanvas.transform.localScale = itemCanvas.transform.parent.InverseTransformVector(viewport.lossyScale);
        } else {
          itemCanvas.transform.localScale = viewport.lossyScale;
        }
        RectTransform rt = itemCanvas.GetComponent<RectTransform>();
        rt.position = viewport.TransformPoint(viewport.rect.center);
        rt.sizeDelta = viewport.rect.size;
        if (itemCamera) {
          itemCamera.transform.position = viewport.position;
        }
        if (viewportCanvas.worldCamera && itemCamera) {
          // Matches the item camera's scale to the viewport's. A viewport camera size of 5, a
          // canvas 1080 pixels high at scale factor 1 and a viewport 540 units high give 5 * 540 /
          // 1080 = 2.5.
          itemCamera.orthographicSize = viewportCanvas.worldCamera.orthographicSize * viewport.rect.size.y / (viewportCanvas.pixelRect.size.y / viewportCanvas.scaleFactor);
        }

        if (debug) {
          LogMon.Log("Grid.SetupCanvas() : Viewport (" + viewport.position.ToString() + "," + viewport.rect.ToString() + "),ItemCamera (" + (itemCamera ? itemCamera.orthographicSize.ToString() : "NULL") + ")");
        }
      }
    }

    /// <summary>
    /// Without clear, only the camera info is refreshed. With clear, the grid is torn down and
    /// rebuilt at the same size, and the list is re-created only if it existed before.
    /// </summary>
    public void RefreshGrid(bool clear = false) {
      if (isCleared)
        return;
      if (!clear) {
        RefreshCameraInfo();
        return;
      }

      bool prevListInitialized = listInitialized;
      if (prevListInitialized) {
        // ClearList must come before SetupSize, because the rows and columns setters throw while
        // listInitialized is true.
        ClearList();
      }

      RefreshCameraInfo();
      SetupGrid();
      SetupSize(size);
      mForceUpdate = true;

      if (prevListInitialized) {
        InitList();
      }
    }

    protected virtual void OnChangeItemCamera() {
      SetupCamera();
      RefreshCameraInfo();
    }
    /// <summary>
    /// The cached canvas belonged to the old viewport, so it is dropped before setup runs again.
    /// </summary>
    protected virtual void OnChangeViewport() {
      mViewportCanvas = null;
      _SetupGrid(false);
    }

    /// <summary>
    /// Fixed and fit-to-viewport counts are resolved first, so a flexible dimension can divide by
    /// them. Example: _columns -1, viewport 500 wide, items 120 wide gives columns 4; then _rows 0
    /// with size 10 gives rows ceil(10 / 4) = 3.
    /// </summary>
    public virtual void SetupSize(int size) {
      if (isCleared)
        return;
      mSize = size;

      // Two flexible dimensions cannot be resolved from each other, so columns fall back to
      // fit-to-viewport.
      if (_rows == FLEXIBLE && _columns == FLEXIBLE) {
        LogMon.LogError("Grid.SetupSize () error :  both of rows and columns can't be flexible !!!", this);
        _columns = FIT_TO_VIEWPORT;
      }

      if (_rows > FLEXIBLE) {
        rows = _rows;
      } else if (_rows == FIT_TO_VIEWPORT) {
        if (!viewport) {
          LogMon.LogError("Grid.SetupSize () error : can't setup rows !!!", this);
          rows = 1;
        } else {
          rows = Mathf.Max(1, (int)(viewport.rect.height / itemSize.y));
        }
      }
      if (_columns > FLEXIBLE) {
        columns = _columns;
      } else if (_columns == FIT_TO_VIEWPORT) {
        if (!viewport) {
          LogMon.LogError("Grid.SetupSize () error : can't setup columns !!!", this);
          columns = 1;
        } else {
          columns = Mathf.Max(1, (int)(viewport.rect.width / itemSize.x));
        }
      }

      // A size of 0 makes this dimension 0, leaving an empty data array.
      if (_rows == FLEXIBLE) {
        rows = Mathf.CeilToInt(size / (float)columns);
      }

      if (_columns == FLEXIBLE) {
        columns = Mathf.CeilToInt(size / (float)rows);
      }

      if (debug) {
        LogMon.Log("Grid.SetupSize() : Size (" + rows.ToString() + "," + columns.ToString() + ")");
      }
    }
    /// <summary>
    /// Drops any previous data through ClearData, then creates one data object per cell bound to
    /// its row and column. The back array starts all null and is filled by AddItem.
    /// </summary>
    public virtual void InitData() {
      if (isCleared)
        return;
      ClearData();

      mDataArray = new GridItemData[rows, columns];
      mBackArray = new GridItemBack[rows, columns];
      for (int r = 0; r < rows; ++r) {
        for (int c = 0; c < columns; ++c) {
          mDataArray[r, c] = NewGridItemData();
          mDataArray[r, c]._InitItem(this, r, c);
        }
      }
    }
    /// <summary>
    /// Loops over the current rows and columns, so it has to run before those counts change. It
    /// clears mDataArray but leaves mBackArray as it is.
    /// </summary>
    public virtual void ClearData() {
      if (mDataArray == null) {
        return;
      }

      for (int r = 0; r < rows; ++r) {
        for (int c = 0; c < columns; ++c) {
          mDataArray[r, c]._ReleaseItem();
        }
      }
      mDataArray = null;
    }

    /// <summary>
    /// A second call on an initialized list only rebinds the visible items through ResetList.
    /// Otherwise it places the grid origin, computes paging, creates items and moves the camera to
    /// the pivot-defined start.
    /// </summary>
    public virtual void InitList() {
      if (isCleared)
        return;
      Init();

      if (mDataArray == null) {
        InitData();
      }
      if (listInitialized) {
        ResetList();
        return;
      }

      // place origin
      if (itemCamera) {
        // The template is shifted before camera info is read, so all later cell positions already
        // include the pivot offset.
        ApplyPivot();
        RefreshCameraInfo();
        mCameraWorldPosition = mCameraTransform.position;
        mGridBounds.center = mTemplateTransform.localPosition;
        mGridBounds.size = Vector3.zero;

        mRowPageable = mRowsInPage < rows;
        mColumnPageable = mColumnsInPage < columns;
      } else {
        // Without a camera nothing can be clipped, so every cell is instantiated below.
        noClipping = true;
        mRowsInPage = visibleColumns = columns;
        mColumnsInPage = visibleRows = rows;
        mRowPageable = _rows == FIT_TO_VIEWPORT;
        mColumnPageable = _columns == FIT_TO_VIEWPORT;
      }
      // Pages are whole grids of data: size 30 in a fixed 5 x 5 grid gives ceil(30 / 25) = 2.
      mMaxPage = Mathf.CeilToInt(size / (float)(rows * columns));
      this.UpdateData("maxPage", mMaxPage);
      this.UpdateData("displayPage", this.displayPage);

      OnPreInitList();

      // In this mode UpdateList returns before its clipping pass, so these items stay until
      // ClearList.
      if (noClipping) {
        for (int r = 0; r < rows; ++r) {
          for (int c = 0; c < columns; ++c) {
            AddItem(r, c);
          }
        }
      }

      // Rebuilt from mCameraItemRect, which only RefreshCameraInfo fills in camera mode.
      mVisibleItemRect = mCameraItemRect;
      mVisibleItemRect.width += itemSize.x * 2F;
      mVisibleItemRect.height += itemSize.y * 2F;
      mVisibleItemRect.x -= itemSize.x;
      mVisibleItemRect.y -= itemSize.y;

      // Must be set before UpdateList, which returns early on an uninitialized list.
      listInitialized = true;

      MoveToStart();
      // Forces the first UpdateList to populate items even if MoveToStart left the camera where it
      // was.
      mForceUpdate = true;
      UpdateList();

      OnPostInitList();
    }

    /// <summary>
    /// Returns the world box from the outer top-left edge of the start cell to the outer
    /// bottom-right edge of the end cell. A block smaller than the viewport is padded to the
    /// viewport size in the direction the pivot allows. Example: a block 3 units high, a viewport 5
    /// high and a Top pivot give a box from the block's top edge down 5 units.
    /// </summary>
    public Bounds CalcWorldBounds(float startRow, float startCol, float endRow, float endCol) {
      Bounds bounds = new Bounds();

      Vector3 start = GetOriginPosition(startRow, startCol) + new Vector3(-itemSize.x / 2.0F, itemSize.y / 2.0F, 0.0F);
      Vector3 end = GetOriginPosition(endRow, endCol) + new Vector3(itemSize.x / 2.0F, -itemSize.y / 2.0F, 0.0F);

      start = mTemplateTransform.parent.transform.TransformPoint(start);
      end = mTemplateTransform.parent.transform.TransformPoint(end);

      bounds.center = (start + end) / 2.0F;
      bounds.Encapsulate(start);
      bounds.Encapsulate(end);

      // Centred pivots grow around the centre, top pivots extend downward from the top edge, and
      // bottom pivots extend upward from the bottom edge.
      if (bounds.size.y < mWorldViewportSize.y) {
        if (pivot == Pivot.Center || pivot == Pivot.Left || pivot == Pivot.Right) {
          bounds.Encapsulate(bounds.center + Vector3.up * mWorldViewportSize.y / 2.0F);
          bounds.Encapsulate(bounds.center + Vector3.down * mWorldViewportSize.y / 2.0F);
        } else if (pivot == Pivot.Top || pivot == Pivot.TopLeft || pivot == Pivot.TopRight) {
          bounds.Encapsulate(start + Vector3.down * mWorldViewportSize.y);
        } else {
          bounds.Encapsulate(end + Vector3.up * mWorldViewportSize.y);
        }
      }

      if (bounds.size.x < mWorldViewportSize.x) {
        if (pivot == Pivot.Center || pivot == Pivot.Top || pivot == Pivot.Bottom) {
          bounds.Encapsulate(bounds.center + Vector3.right * mWorldViewportSize.x / 2.0F);
          bounds.Encapsulate(bounds.center + Vector3.left * mWorldViewportSize.x / 2.0F);
        } else if (pivot == Pivot.Left || pivot == Pivot.BottomLeft || pivot == Pivot.TopLeft) {
          bounds.Encapsulate(start + Vector3.right * mWorldViewportSize.x);
        } else {
          bounds.Encapsulate(end + Vector3.left * mWorldViewportSize.x);
        }
      }

      return bounds;
    }

    /// <summary>
    /// Fills mItemWorldBounds and mScrollWorldBounds by moving the camera to each extreme cell,
    /// clamping it and reading where it lands. The camera is put back afterwards.
    /// </summary>
    public void UpdateBounds() {
      if (!gridCamera)
        return;
      Vector3 prevCameraPosition = mCameraTransform.position;
      mItemWorldBounds = CalcWorldBounds(0.0F, 0.0F, rows - 1, columns - 1);
      gridCamera.bounds = mItemWorldBounds;

      mCameraTransform.position = mTemplateTransform.parent.TransformPoint(GetOriginPosition(rows - 1, columns - 1));
      gridCamera.ConstrainToBounds(true);
      Vector3 minPosition = mCameraTransform.position;

      mCameraTransform.position = mTemplateTransform.parent.TransformPoint(GetOriginPosition(0, 0));
      gridCamera.ConstrainToBounds(true);
      Vector3 maxPosition = mCameraTransform.position;

      // Rows grow downward, so the first cell gives the higher y. After the swap, maxPosition
      // holds the first column's x and the last row's y (the min corner with an unrotated,
      // positively scaled parent) and goes to SetMinMax as the min.
      float tmp = maxPosition.y;
      maxPosition.y = minPosition.y;
      minPosition.y = tmp;

      mScrollWorldBounds.SetMinMax(maxPosition, minPosition);

      // Fixed bounds take precedence over a scroll constraint, but either replaces only the
      // camera's limits; the scroll range above stays based on all cells.
      if (useFixedBounds) {
        gridCamera.bounds = fixedBounds;
      } else if (mConstraintScroll) {
        gridCamera.bounds = CalcWorldBounds(scrollRowRange.x, scrollColRange.x, scrollRowRange.y, scrollColRange.y);
      }
      // Restoring the camera and clamping once more keeps the view where it was, adjusted only if
      // it now falls outside the bounds.
      mCameraTransform.position = prevCameraPosition;
      gridCamera.ConstrainToBounds(true);
    }

    /// <summary>
    /// Rebinds each visible item to whatever data is now stored at its row and column, without
    /// creating or destroying anything.
    /// </summary>
    public void ResetList() {
      if (isCleared)
        return;
      for (int i = 0; i < mVisibleItems.Count; ++i) {
        mVisibleItems[i]._InitItem(this, GetItemData(mVisibleItems[i].row, mVisibleItems[i].column));
      }
    }
    /// <summary>
    /// Destroys the visible items and all backs, both assigned and spare, drops both arrays and
    /// marks the list uninitialized. Movers in mMovers are not touched here.
    /// </summary>
    public virtual void ClearList(bool isBeingDestroyed = false) {
      if (isCleared)
        return;
      if (isBeingDestroyed) {
        isDestroying = true; // prevent being added to cache for safe removal
      }

      ClearData();

      for (int i = 0; i < mVisibleItems.Count; ++i) {
        GridItem item = mVisibleItems[i];
        // Skips entries whose GameObject has already been destroyed.
        if (!item)
          continue;

        item._ReleaseItem();
        UI.UIManager.Destroy(item.gameObject);
      }
      if (mBackArray != null) {
        for (int r = 0; r < rows; ++r) {
          for (int c = 0; c < columns; ++c) {
            GridItemBack back = mBackArray[r, c];
            if (back == null)
              continue;
            UI.UIManager.Destroy(back.gameObject);
          }
        }
      }
      for (int i = 0; i < mSpareBacks.Count; ++i) {
        GridItemBack back = mSpareBacks[i];
        UI.UIManager.Destroy(back.gameObject);
      }
      mSpareBacks.Clear();
      mVisibleItems.Clear();

      mDataArray = null;
      mBackArray = null;

      listInitialized = false;
    }

    /// <summary>
    /// Shifts the template so the chosen pivot edge of the block lands on the template's original
    /// position. With 3 columns 100 wide, TopRight moves x by -200 so the last column sits there.
    /// With 3 rows 100 high, Bottom moves y by +200 so the last row sits there. Center moves by
    /// half of each.
    /// </summary>
    private void ApplyPivot() {
      Vector2 pivotPosition = new Vector2(itemSize.x * (columns - 1), itemSize.y * (rows - 1));
      if (pivot == Pivot.Top || pivot == Pivot.Center || pivot == Pivot.Bottom) {
        pivotPosition.x *= -0.5F;
      } else if (pivot == Pivot.TopRight || pivot == Pivot.Right || pivot == Pivot.BottomRight) {
        pivotPosition.x *= -1.0F;
      } else {
        pivotPosition.x = 0.0F;
      }
      if (pivot == Pivot.Left || pivot == Pivot.Center || pivot == Pivot.Right) {
        pivotPosition.y *= 0.5F;
      } else if (pivot == Pivot.BottomLeft || pivot == Pivot.Bottom || pivot == Pivot.BottomRight) {
        pivotPosition.y *= 1.0F;
      } else {
        pivotPosition.y = 0.0F;
      }
      mTemplateTransform.localPosition = mTemplatePosition + new Vector3(pivotPosition.x, pivotPosition.y);
    }

    /// <summary>
    /// Places the camera so the pivot edges of the grid meet the matching edges of the view. For
    /// TopLeft with a view 4.0 columns wide, col is 1.5: the view's left edge then falls at 1.5 - 2
    /// = -0.5, which is the left edge of column 0.
    /// </summary>
    public void MoveToStart() {
      if (!itemCamera)
        return;

      float row = 0.0F, col = 0.0F;

      // Fractional counts taken straight from the camera rect; these locals hide the integer
      // properties of the same name.
      float visibleColumns = mCameraItemRect.width / itemSize.x;
      float visibleRows = mCameraItemRect.height / itemSize.y;

      if (pivot == Pivot.Top || pivot == Pivot.Center || pivot == Pivot.Bottom) {
        col = (columns - 1) / 2.0F;
      } else if (pivot == Pivot.TopRight || pivot == Pivot.Right || pivot == Pivot.BottomRight) {
        col = (columns) - (visibleColumns - 1.0F) / 2.0F;
      } else {
        col = (visibleColumns - 1.0F) / 2.0F;
      }
      if (pivot == Pivot.Left || pivot == Pivot.Center || pivot == Pivot.Right) {
        row = (rows - 1) / 2.0F;
      } else if (pivot == Pivot.BottomLeft || pivot == Pivot.Bottom || pivot == Pivot.BottomRight) {
        row = (rows) - (visibleRows - 2.0F) / 2.0F;
      } else {
        row = (visibleRows - 1.0F) / 2.0F;
      }

      MoveToItem(row, col, true);
    }

    /// <summary>
    /// The index overload maps index to (index / columns, index % columns): with 4 columns, index 9
    /// is row 2, column 1.
    /// </summary>
    public GridItem AddItem(int row, int col) {
      return AddItem(row, col, false, true);
    }
    public GridItem AddItem(int row, int col, bool invulnerable) {
      return AddItem(row, col, invulnerable, true);
    }
    public GridItem AddItem(int  index, bool invulnerable) {
      return AddItem(index / columns, index % columns, invulnerable);
    }
    /// <summary>
    /// Instantiates an item from the cache, places it at its cell, binds it to that cell's data and
    /// grows mGridBounds. With addToArray false, the item is not tracked, so UpdateList never clips
    /// it and ClearList never destroys it. Throws outside play mode.
    /// </summary>
    public GridItem AddItem(int row, int col, bool invulnerable, bool addToArray) {
      if (!Application.isPlaying)
        throw new Exception("Grid.AddItem() is called in Editor Mode");
      GridItem item = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<GridItem>(itemTemplate, null, true);
      Transform itemTransform = item.transform;
      item.gameObject.SetActive(true);
      item.SetPosition(GetOriginPosition(row, col));
      item.invulnerable = invulnerable;

      item._InitItem(this, GetItemData(row, col));
      mGridBounds.Encapsulate(itemTransform.localPosition);

      if (addToArray) {
        mVisibleItems.Add(item);
        // Only a cell with no back gets one: a spare back first, otherwise a new one from
        // backTemplate. With neither, the cell's entry stays null.
        if (mBackArray != null && mBackArray[row, col] == null) {
          GridItemBack back = null;
          if (mSpareBacks.Count != 0) {
            back = mSpareBacks[0];
            mSpareBacks.RemoveAt(0);
          } else if (backTemplate != null) {
            back = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<GridItemBack>(backTemplate, null, true);
          }
          if (back != null) {
            InitItemBack(back, row, col);
          }
          mBackArray[row, col] = back;
        }
      }
      return item;
    }

    /// <summary>
    /// Activates a back, places it at its cell's position at depth backZ and binds it to the row
    /// and column.
    /// </summary>
    protected void InitItemBack(GridItemBack back, int row, int column) {
      Transform backTransform = back.transform;
      back.gameObject.SetActive(true);
      Vector3 position = GetOriginPosition(row, column);
      position.z = backZ;
      backTransform.localPosition = position;
      back._InitBack(this, row, column);
    }

    /// <summary>
    /// Clips and fills items for the current camera position. It skips the work when the camera has
    /// not moved since the last pass, unless mForceUpdate is set.
    /// </summary>
    protected void UpdateList() {
      if (!listInitialized)
        return;
      if (!itemCamera)
        return;
      if (!mForceUpdate && mCameraWorldPosition == mCameraTransform.position)
        return;
      mForceUpdate = false;
      mCameraWorldPosition = mCameraTransform.position;

      if (verticalSlider) {
        // A flat scroll range would divide by zero, so the slider is set to 0 instead.
        if (mScrollWorldBounds.max.y == mScrollWorldBounds.min.y) {
          verticalSlider.value = 0;
        } else {
          verticalSlider.value = 1.0F - (mScrollWorldBounds.max.y - mCameraWorldPosition.y) / (mScrollWorldBounds.max.y - mScrollWorldBounds.min.y);
        }
      }
      if (horizontalSlider) {
        if (mScrollWorldBounds.max.x == mScrollWorldBounds.min.x) {
          horizontalSlider.value = 0;
        } else {
          horizontalSlider.value = (mScrollWorldBounds.max.x - mCameraWorldPosition.x) / (mScrollWorldBounds.max.x - mScrollWorldBounds.min.x);
        }
      }

      // Both rects follow the camera; the visible rect keeps the one-item margin set in
      // RefreshCameraInfo and InitList.
      mCameraItemRect.center = mTemplateTransform.parent.InverseTransformPoint(mCameraTransform.position);
      mVisibleItemRect.center = mTemplateTransform.parent.InverseTransformPoint(mCameraWorldPosition);
      if (noClipping)
        return;

      // Removal pass. The i-- after RemoveAt keeps the index on the element that moved into slot
      // i.
      for (int i = 0; i < mVisibleItems.Count; ++i) {
        GridItem item = mVisibleItems[i];
        // Invulnerable items are never clipped, whatever their position.
        if (item.invulnerable)
          continue;
        if (mVisibleItemRect.Contains(GetOriginPosition(item.row, item.column)))
          continue;
        // Clearing the data's link lets the fill loop below treat this cell as empty when it comes
        // back into view.
        item.itemData.gridItem = null;
        mVisibleItems.RemoveAt(i--);
        UI.UIManager.Destroy(item.gameObject);

        // The cell's back is parked in mSpareBacks instead of being destroyed, so AddItem can
        // reuse it.
        GridItemBack back = mBackArray[item.row, item.column];
        if (back != null) {
          back.gameObject.SetActive(false);
          mSpareBacks.Add(back);
          mBackArray[item.row, item.column] = null;
        }
        item._ReleaseItem();
        item.gameObject.SetActive(false);
      }

      // First row or column whose centre is inside the visible rect's top or left edge. With the
      // template at y 0, items 100 high and the rect top at -250, (0 + 250) / 100 + 1 = 3.5 gives
      // row 3, centred at -300. The clamp keeps the result inside 0..rows.
      int startRow = (int)Mathf.Clamp((mTemplateTransform.localPosition.y - mVisibleItemRect.y - mVisibleItemRect.height) / itemSize.y + 1.0F, 0.0F, rows);
      int startCol = (int)Mathf.Clamp((-mTemplateTransform.localPosition.x + mVisibleItemRect.x) / itemSize.x + 1.0F, 0.0F, columns);
      int endRow = Mathf.Min(startRow + this.visibleRows, rows);
      int endCol = Mathf.Min(startCol + this.visibleColumns, columns);
      for (int r = startRow; r < endRow; ++r) {
        for (int c = startCol; c < endCol; ++c) {
          // Cells that already have a view are left alone, so only newly uncovered cells get
          // items.
          if (GetItemData(r, c).gridItem != null)
            continue;

          // Tests the plain cell position without GetOriginPositionOffset, so visibility depends
          // on the unshifted grid.
          Vector3 position = mTemplateTransform.localPosition + new Vector3(c * itemSize.x, -r * itemSize.y, 0.0F);
          if (!mVisibleItemRect.Contains(position))
            continue;

          AddItem(r, c);
        }
      }

      if (debug) {
        LogMon.Log(String.Format("Grid.UpdateList() : CamPos({0},{1},{2}) / start({3},{4}) / end({5},{6}) / VisibleRect({7},{8},{9},{10}), Template({11})"
            , mCameraWorldPosition.x, mCameraWorldPosition.y, mCameraWorldPosition.z
            , startRow, startCol
            , endRow, endCol
            , mVisibleItemRect.center.x, mVisibleItemRect.center.y, mVisibleItemRect.size.x, mVisibleItemRect.size.y
            , mTemplateTransform.parent.localToWorldMatrix
            ));
      }
    }

    /// <summary>
    /// Countdown: -1 is idle. A template resize sets 0, so RefreshGrid runs later in the same
    /// LateUpdate. A viewport change sets 1, so RefreshGrid runs two LateUpdates later.
    /// </summary>
    int mNeedRefresh = -1;
    /// <summary>
    /// Running in LateUpdate lets UpdateList see camera moves made during this frame's Update
    /// calls.
    /// </summary>
    protected virtual void LateUpdate() {
      if (mItemTemplateRect != itemTemplate.rectTransform.rect) {
        mItemTemplateRect = itemTemplate.rectTransform.rect;
        mNeedRefresh = 0;
      }
      if (mNeedRefresh >= 0) {
        mNeedRefresh -= 1;
        if (mNeedRefresh == -1) {
          RefreshGrid();
        }
      }
      if (viewport) {
        // SetupGrid reaches SetupCanvas, which stores the new rect and scale, so each change is
        // detected only once.
        if (viewport.rect != mViewportRect || viewport.lossyScale != mViewportScale) {
          mNeedRefresh = 1;
          RefreshCameraInfo();
          SetupGrid();
        }
      }
      UpdateList();
    }

    /// <summary>
    /// Row and column may be fractional. Without a GridCamera, it falls back to setting the
    /// ScrollRect's normalized position from row / visibleRows and col / visibleColumns.
    /// </summary>
    public void MoveToItem(float row, float col, bool immediate = true, bool freeMove = false, float duration = -1) {
      if (!gridCamera) {
        if (scrollRect) {
          Vector2 position = new Vector2((row) / visibleRows, (col) / visibleColumns);
          scrollRect.normalizedPosition = position;
        }
        return;
      }
      MoveToPosition(GetOriginPosition(row, col), immediate, freeMove, duration);
    }
    /// <summary>
    /// Converts a world point into the template parent's local space, which MoveToPosition expects.
    /// </summary>
    public void MoveToWorldPosition(Vector3 position, bool immediate, bool freeMove, float duration) {
      if (!gridCamera)
        return;
      MoveToPosition(mTemplateTransform.parent.InverseTransformPoint(position), immediate, freeMove, duration);
    }
    public void MoveToPosition(Vector3 position, bool immediate, float duration = -1) {
      MoveToPosition(position, immediate, false, duration);
    }
    /// <summary>
    /// Unless freeMove is set, it stops the camera's own motion, keeps the axis the camera does not
    /// scroll on, and clamps to bounds. For an animated move, the clamped target is computed first,
    /// the camera goes back to where it was, and it tweens to that target.
    /// </summary>
    public void MoveToPosition(Vector3 position, bool immediate, bool freeMove, float duration) {
      if (!gridCamera)
        return;
      Vector3 prevPosition = mCameraTransform.position;
      if (!freeMove && gridCamera) {
        gridCamera.Stop();
        if (gridCamera.scrollType == DraggableCamera.ScrollType.Horizontal) {
          position.y = prevPosition.y;
        } else if (gridCamera.scrollType == DraggableCamera.ScrollType.Vertical) {
          position.x = prevPosition.x;
        }
      }

      mCameraTransform.position = mTemplateTransform.parent.TransformPoint(position);
      if (gridCamera) {
        gridCamera.ConstrainToBounds(!freeMove);
      }

      // Stops any running move tween so it cannot overwrite the position just set.
      StopMove();
      if (immediate)
        return;

      // The target is read after clamping, so the tween ends inside the bounds.
      position = mCameraTransform.position;
      mCameraTransform.position = prevPosition;
      iTween.MoveTo(mCameraTransform.gameObject, iTween.Hash(
          "position", position,
          "islocal", false,
          "time", duration <= 0.0F ? UnityEngine.Random.Range(iTweenTime.x, iTweenTime.y) : duration,
          "easeType", iTweenEaseType.ToString()
      ));
    }
    public void StopMove() {
      if (gridCamera) {
        iTween.Stop(gridCamera.gameObject, "move");
      }
    }

    /// <summary>
    /// Re-places every visible item at its current cell, for example after the template moves or
    /// the offsets change.
    /// </summary>
    public void UpdatePositions() {
      for (int i = 0; i < mVisibleItems.Count; ++i) {
        GridItem item = mVisibleItems[i];
        item.SetPosition(GetOriginPosition(item.row, item.column));
      }
    }

    /// <summary>
    /// A fractional row or column interpolates between cells, while the offset hook receives the
    /// truncated cell. With items 100 high, row 1.5 is 150 below the template.
    /// </summary>
    public Vector3 GetOriginPosition(float row, float col) {
      return mTemplateTransform.localPosition + new Vector3(col * itemSize.x, -row * itemSize.y, 0.0F) + GetOriginPositionOffset((int)row, (int)col);
    }
    public Vector3 GetOriginPosition(int row, int col) {
      return mTemplateTransform.localPosition + new Vector3(col * itemSize.x, -row * itemSize.y, 0.0F) + GetOriginPositionOffset(row, col);
    }
    /// <summary>
    /// Hook for shifting individual cells; AddItem, backs and the movement helpers use it.
    /// </summary>
    public virtual Vector3 GetOriginPositionOffset(int row, int col) {
      return Vector3.zero;
    }

    /// <summary>
    /// Indices outside the grid give null instead of an exception.
    /// </summary>
    public GridItemData GetItemData(int row, int col) {
      if (row < 0 || row >= rows || col < 0 || col >= columns)
        return null;
      return mDataArray[row, col];
    }
    public GridItemData GetItemData(int index) {
      return GetItemData(index / columns, index % columns);
    }
    public GridItem GetItem(int row, int col) {
      if (mDataArray == null || row < 0 || row >= rows || col < 0 || col >= columns)
        return null;
      return mDataArray[row, col].gridItem;
    }
    public GridItem GetItem(int index) {
      return GetItem(index / columns, index % columns);
    }
    /// <summary>
    /// Items that are not of type T fail the "as" cast and are skipped.
    /// </summary>
    public void TraverseVisibleItems<T>(System.Action<T> onTraverse) where T : GridItem {
      if (onTraverse == null)
        return;
      for (int i = 0 ; i < mVisibleItems.Count ; ++i) {
        T item = mVisibleItems[i] as T;
        if (!item)
          continue;
        onTraverse(item);
      }
    }
    public GridItemBack GetItemBack(int row, int col) {
      if (row < 0 || row >= rows || col < 0 || col >= columns)
        return null;
      return mBackArray[row, col];
    }
    /// <summary>
    /// Returns a copy of the movers at the cell, which may be empty, or null if that cell was never
    /// used.
    /// </summary>
    public GridItem[] GetMover(int row, int col) {
      ulong eId = MakeULong(row, col);
      if (mMoverDict.ContainsKey(eId)) {
        return mMoverDict[eId].ToArray();
      }
      return null;
    }

    /// <summary>
    /// Maps a local position to the nearest cell. With 100-unit items and an offset of (230, -180)
    /// from the template, col is (int)2.8 = 2 and row is -(int)(-2.3) = 2. Returns false outside
    /// the grid.
    /// </summary>
    public bool GetItemData(Vector2 position, out int row, out int col, out GridItemData item) {
      if (position.x == 0.0F) {
        col = 0;
        row = 0;
        item = null;
        return false;
      }
      Vector2 xy = position - new Vector2(mTemplateTransform.localPosition.x, mTemplateTransform.localPosition.y);
      col = (int)(xy.x / itemSize.x + 0.5F);
      row = -(int)(xy.y / itemSize.y - 0.5F);
      if (0 <= row && row < rows && 0 <= col && col < columns) {
        item = mDataArray[row, col];
        return true;
      }
      item = null;
      return false;
    }

    #region Drag Events
    public virtual void ReplaceItems(GridItemData item1, GridItemData item2, bool immediate) {
      ReplaceItems(item1, item2, immediate, true, true);
    }
    /// <summary>
    /// Swaps the cells of two data entries. A data entry with no view first gets one at its current
    /// cell if the cell it is moving to is visible, so it can slide over instead of popping in.
    /// Backs stay on their cells and only switch their itemData.
    /// </summary>
    public virtual void ReplaceItems(GridItemData item1, GridItemData item2, bool immediate, bool move1, bool move2) {
      int r1 = item1.row, c1 = item1.column;
      if (item1.gridItem == null && mVisibleItemRect.Contains(GetOriginPosition(item2.row, item2.column))) {
        AddItem(item1.row, item1.column);
      }
      if (item2.gridItem == null && mVisibleItemRect.Contains(GetOriginPosition(item1.row, item1.column))) {
        AddItem(item2.row, item2.column);
      }

      // Swaps row and column first, then writes both entries back into mDataArray at their new
      // cells.
      item1.row = item2.row; item1.column = item2.column;
      item2.row = r1; item2.column = c1;
      mDataArray[item1.row, item1.column] = item1;
      mDataArray[item2.row, item2.column] = item2;

      if (mBackArray != null) {
        if (mBackArray[item1.row, item1.column] != null) {
          mBackArray[item1.row, item1.column].itemData = item1;
        }
        if (mBackArray[item2.row, item2.column] != null) {
          mBackArray[item2.row, item2.column].itemData = item2;
        }
      }

      // Immediate swaps snap the views; otherwise each view moves to its new position. move1 and
      // move2 let the caller leave a view in place.
      if (immediate) {
        if (item1.gridItem && move1) {
          item1.gridItem.SetPosition(GetOriginPosition(item1.row, item1.column));
        }
        if (item2.gridItem && move2) {
          item2.gridItem.SetPosition(GetOriginPosition(item2.row, item2.column));
        }
      } else {
        if (item1.gridItem && move1) {
          item1.gridItem.MoveToPosition(GetOriginPosition(item1.row, item1.column));
        }
        if (item2.gridItem && move2) {
          item2.gridItem.MoveToPosition(GetOriginPosition(item2.row, item2.column));
        }
      }
      OnReplaceItems(item1, item2);
    }

    /// <summary>
    /// Each pass re-reads the item's cell and dragging offset. An offset beyond half a cell picks
    /// the neighbouring cell (with items 100 wide, x 130 means one column right), and the swap
    /// repeats until no neighbour is picked, the move isn't allowed, or the target is off the grid.
    /// </summary>
    public virtual void OnDragItem(GridItem item, Vector2 delta) {
      if (dragReplacable) {
        while (true) {
          int row = item.row;
          int col = item.column;
          Vector3 draggingOffset = item.draggingOffset;
          if (draggingOffset.x > itemSize.x / 2) {
            col += 1;
          } else if (draggingOffset.x < -itemSize.x / 2) {
            col -= 1;
          }
          if (draggingOffset.y > itemSize.y / 2) {
            row -= 1;
          } else if (draggingOffset.y < -itemSize.y / 2) {
            row += 1;
          }
          row = Mathf.Clamp(row, 0, rows - 1);
          col = Mathf.Clamp(col, 0, columns - 1);

          if (row == item.row && col == item.column) {
            break;
          }

          if (!item.IsDraggableTo(row, col)) {
            break;
          }

          GridItemData otherItem = GetItemData(row, col);
          if (otherItem == null) {
            break;
          }
          ReplaceItems(item.itemData, otherItem, false);
        }
      }
    }

    /// <summary>
    /// Pad drags move the camera the opposite way, scaled by 1.5 times the scroll range. A
    /// dragDelta x of 0.1 over a range 20 wide moves the camera -3 world units.
    /// </summary>
    public void OnMovePad(Vector2 dragDelta, Vector2 dragSum) {
      Vector3 delta = new Vector3(-dragDelta.x * mScrollWorldBounds.size.x * 1.5F, -dragDelta.y * mScrollWorldBounds.size.y * 1.5F, 0.0F);
      MoveToPosition(mTemplateTransform.parent.InverseTransformPoint(mCameraTransform.position + delta), true, 0.0F);
    }

    public virtual void OnDragMover(GridItem mover, Vector2 delta) {
    }

    /// <summary>
    /// Scales a screen-space vector by the size of a pixel, turning a pixel delta into world units.
    /// </summary>
    public Vector2 CalcScreenPoint(Vector2 point) {
      point.x *= mScreenToWorld.x;
      point.y *= mScreenToWorld.y;
      return point;
    }

    /// <summary>
    /// Movers always go back to their own cell and return true. With dropReplacable, the drop cell
    /// comes from the item's local position and the result is true only if a swap happened. Every
    /// other case sends the item back to its cell and returns false.
    /// </summary>
    public virtual bool OnDropItem(GridItem item, GameObject drop) {
      if (item.mover) {
        item.MoveToItem(item.row, item.column, 10);
        return true;
      } else if (dropReplacable) {
        int row, col;
        GridItemData otherItem;
        if (GetItemData(item.transform.localPosition, out row, out col, out otherItem) && otherItem != item.itemData) {
          ReplaceItems(item.itemData, otherItem, false);
          return true;
        } else {
          item.MoveToItem(item.row, item.column, 10);
        }
      } else {
        item.MoveToItem(item.row, item.column, 10);
      }
      return false;
    }

    public virtual void OnScrollEnd(GridItem item) {
    }

    /// <summary>
    /// After the swap, each entry's previous cell is the other entry's current one, so each data
    /// entry and its view are told where it came from.
    /// </summary>
    public virtual void OnReplaceItems(GridItemData item1, GridItemData item2) {
      item1.OnReplaced(item2.row, item2.column);
      item2.OnReplaced(item1.row, item1.column);
      if (item1.gridItem) {
        item1.gridItem.OnReplaced(item2.row, item2.column);
      }
      if (item2.gridItem) {
        item2.gridItem.OnReplaced(item1.row, item1.column);
      }
    }
    #endregion

    #region Movers
    /// <summary>
    /// The caller has already updated mover.row and column. prevRow and prevColumn must name a cell
    /// the mover is listed under, since the dictionary indexer throws KeyNotFoundException for an
    /// unknown key.
    /// </summary>
    public void MoverMoved(GridItem mover, int prevRow, int prevColumn) {
      ulong eId = MakeULong(prevRow, prevColumn);
      List<GridItem> array = mMoverDict[eId];
      for (int i = 0; i < array.Count; ++i) {
        if (array[i] == mover) {
          array.RemoveAt(i--);
        }
      }
      eId = MakeULong(mover.row, mover.column);
      if (!mMoverDict.ContainsKey(eId)) {
        mMoverDict.Add(eId, new List<GridItem>());
      }
      mMoverDict[eId].Add(mover);

      OnMoverMoved(mover, prevRow, prevColumn);
    }
    /// <summary>
    /// A mover gets its own data object outside mDataArray and is parented under the template's
    /// parent. A null template falls back to itemTemplate. It is tracked both in mMovers and under
    /// its cell.
    /// </summary>
    public GridItem SpawnMover(GridItem template, int row, int col) {
      if (!Application.isPlaying)
        throw new Exception("Grid.SpawnMover() is called in Editor Mode");
      if (template == null)
        template = itemTemplate;
      GridItem spawn = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<GridItem>(template, mTemplateTransform.parent, true);
      if (spawn == null) {
        throw new Exception("NorneFen.Grid.Grid.SpawnMover() error : failed to instantiate !!!");
      }
      var data = NewGridItemData();
      data.mover = true;
      data._InitItem(this, row, col);
      spawn.mover = true;
      spawn._InitItem(this, data);

      mMovers.Add(spawn);
      ulong eId = MakeULong(row, col);
      if (!mMoverDict.ContainsKey(eId)) {
        mMoverDict.Add(eId, new List<GridItem>());
      }
      mMoverDict[eId].Add(spawn);

      return spawn;
    }
    /// <summary>
    /// The mover is also removed from mMoverDict under its cell.
    /// </summary>
    public void RemoveMover(GridItem mover) {
      // The lookup uses the mover's current row and column, so after a move it is found only if
      // MoverMoved re-registered it.
      List<GridItem> cellMovers;
      if (mMoverDict.TryGetValue(MakeULong(mover.row, mover.column), out cellMovers)) {
        cellMovers.Remove(mover);
      }
      mover.itemData._ReleaseItem();
      mover._ReleaseItem();
      mMovers.Remove(mover);
      UI.UIManager.Destroy(mover.gameObject);
    }
    #endregion

    /// <summary>
    /// Shows the bounds computed by the last UpdateBounds; they stay empty until a GridCamera
    /// exists.
    /// </summary>
    protected virtual void OnDrawGizmosSelected() {
      Gizmos.color = Color.yellow;
      Gizmos.DrawWireCube(mItemWorldBounds.center, mItemWorldBounds.size);
    }

    #endregion


    [EditorButton("SetupGrid")]
    public bool setupGrid;
    [EditorButton("RefreshCameraInfo")]
    public bool refreshCameraInfo;
    [EditorButton("TestGrid")]
    public bool testGrid;
  }
}
