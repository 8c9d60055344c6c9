/*
 * Presents one cell of a Grid and handles its input. The grid binds it to a GridItemData through
 * _InitItem, which places it at the cell's origin and runs the InitItem and UpdateItem hooks, and
 * unbinds it through _ReleaseItem. Drags build up an offset that becomes a move along one axis,
 * clamped to one item size, unless the grid allows free dragging; on release the grid is asked to
 * drop the item. A mover item instead takes the row and column of the cell under it while dragged,
 * and OnReplaced shifts its origin to match. Moves are iTween tweens, with isMoving set until one
 * completes or is stopped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using NorneFen.UI;

namespace NorneFen.Grid
{
    public class GridItem : DataContainer
    {
        public enum Direction
        {
            None,
            Up,
            Right,
            Down,
            Left,
            Max
        }

        /// <summary>
        /// Unit steps indexed by Direction, None through Left. Y points up, so Up lowers the row:
        /// DragDirection checks row - y and column + x.
        /// </summary>
        public static Vector2[] directions =
            new Vector2[]
        {
            new Vector2(0, 0),
            new Vector2(0, 1),
            new Vector2(1, 0),
            new Vector2(0, -1),
            new Vector2(-1, 0)
        };

        public bool draggable;
        public bool dragSnap;
        /// <summary>
        /// Z offsets added to positions: dragZ while dragging or on mover origins, normalZ at rest
        /// through SetPosition.
        /// </summary>
        public float dragZ = -1.0f;
        public float normalZ;
        Direction mDirection = Direction.None;
        public Direction direction
        {
            get { return mDirection; }
        }
        public GridItemTrigger trigger;

        /// <summary>
        /// Drag distance since the drag began, relative to the current origin, less whatever the
        /// buffer is still absorbing after a snap.
        /// </summary>
        protected Vector2 mDraggingOffset;
        /// <summary>
        /// Displacement actually applied to the origin on the last drag step, after axis locking
        /// and clamping.
        /// </summary>
        protected Vector3 mDraggingMove;
        /// <summary>
        /// Drag distance still to be absorbed after a dragSnap replacement; OnReplaced fills it and
        /// CalcDragBuffer drains it.
        /// </summary>
        protected Vector2 mDraggingBuffer;
        /// <summary>
        /// Resting local position of the current cell; drags, EndDrag and OnReplaced all work
        /// relative to it.
        /// </summary>
        protected Vector3 mOriginPosition;

        public Vector2 draggingOffset
        {
            // True pointer offset from the current origin, since the buffered part was taken out
            // of mDraggingOffset.
            get { return mDraggingOffset - mDraggingBuffer; }
        }

        public Vector3 originPosition
        {
            get { return mOriginPosition; }
        }

        public bool mover;
        
        /// <summary>
        /// Set by EndDrag so further drag events are ignored until the press is released.
        /// </summary>
        protected bool mEndDragging = false;
        private bool mIsDragging = false;
        public bool isDragging
        {
            get { return mIsDragging; }
        }

        private bool mInvulnerable = false;
        public bool invulnerable
        {
            get { return mInvulnerable; }
            set { mInvulnerable = value; }
        }

        /// <summary>
        /// Minimum and maximum seconds for a move tween; each tween picks a random time in this
        /// range.
        /// </summary>
        public Vector2 iTweenTime = new Vector2(0.2f, 0.3f);
        public iTween.EaseType iTweenEaseType = iTween.EaseType.easeInOutBack;

        protected RectTransform mTransform;

        public new RectTransform transform
        {
            get
            {
                // The cast yields null for a plain Transform, so the lookup is retried on each
                // access until it succeeds.
                if (!mTransform)
                    mTransform = base.transform as RectTransform;
                return mTransform;
            }
        }

        protected DragCamera mDragCamera;
        protected Grid mGrid;
        public Grid grid
        {
            get { return mGrid; }
        }

        protected GridItemData mItemData;
        public GridItemData itemData
        {
            get { return mItemData; }
        }
        public int row
        {
            get { return mItemData.row; }
        }
        public int column
        {
            get { return mItemData.column; }
        }
        public int originRow
        {
            get { return mItemData.originRow; }
        }
        public int originColumn
        {
            get { return mItemData.originColumn; }
        }

        public object userData
        {
            get;
            set;
        }

        [DataObservable]
        public int index
        {
            // Falls back to 0 while no data is bound.
            get { return mItemData == null ? 0 : mItemData.index; }
        }

        [DataObservable]
        public int pagedIndex
        {
            get { return mItemData == null ? 0 : mItemData.pagedIndex; }
        }

        bool mInitailized;
        public bool initialized
        {
            get { return mInitailized; }
        }

        /// <summary>
        /// Children present at the first Setup. ClearChildren never destroys these, only children
        /// added later.
        /// </summary>
        protected HashSet<Transform> mOriginChildren = new HashSet<Transform>();
        /// <summary>
        /// Scratch list reused by ClearChildren.
        /// </summary>
        protected List<Transform> mNewChildren = new List<Transform>();

        protected bool mSetup;
        /// <summary>
        /// A GridItemTrigger is linked back to this item and doubles as the DragCamera; without
        /// one, a plain DragCamera on the object is used. The trigger lookup runs on every call,
        /// but the original children are recorded only once.
        /// </summary>
        protected void Setup()
        {
            if(!trigger)
                trigger = GetComponent<GridItemTrigger>();

            if (trigger)
            {
                trigger.gridItem = this;
                mDragCamera = trigger;
            }
            else
            {
                mDragCamera = GetComponent<DragCamera>();
            }

            // Collected once, whether Awake or _InitItem comes first.
            for (int i = 0; !mSetup && i < transform.childCount; ++i)
            {
                Transform t = transform.GetChild(i);
                mOriginChildren.Add(t);
            }
            mSetup = true;
        }

        protected virtual void Awake()
        {
            Setup();
        }

        protected virtual void OnDestroy() {}

        /// <summary>
        /// InitItem runs before UpdateItem, and initialized becomes true only after both.
        /// </summary>
        public void _InitItem(Grid list, GridItemData itemData)
        {
            if (!mSetup) Setup();

            mGrid = list;
            mItemData = itemData;
            itemData.gridItem = this;

            mOriginPosition = mGrid.GetOriginPosition(row, column);
            // Mover origins already carry dragZ, which is why OnDragItem adds dragZ only for
            // non-movers.
            if (mover)
                mOriginPosition.z += dragZ;
            SetPosition(mOriginPosition);

            gameObject.name = GetType().ToString() + " (" + row + "," + column + ")";

            if(mDragCamera)
                mDragCamera.draggableCamera = draggable || mGrid.scrollOnlyPad ? null : mGrid.gridCamera;

            ClearChildren();

            InitItem();
            UpdateItem();
            mInitailized = true;
        }

        /// <summary>
        /// ReleaseItem runs before the added children are destroyed and before the data link is
        /// cleared, so subclasses can still reach both.
        /// </summary>
        public void _ReleaseItem()
        {
            ReleaseItem();
            ClearChildren();
            mItemData.gridItem = null;
            userData = null;
            mInitailized = false;
        }

        /// <summary>
        /// Destroys every child not recorded at the first Setup. Children are first copied to a
        /// list, so the destroy loop works on a fixed snapshot instead of indexes into the live
        /// child list.
        /// </summary>
        public void ClearChildren()
        {
            mNewChildren.Clear();
            for (int i = 0; i < transform.childCount; ++i)
            {
                mNewChildren.Add(transform.GetChild(i));
            }

            for (int i = 0; i < mNewChildren.Count; ++i)
            {
                Transform t = mNewChildren[i];
                if (!mOriginChildren.Contains(t))
                {
                    UIManager.Destroy(t.gameObject);
                }
            }
            mNewChildren.Clear();
        }

        public void SetPosition(Vector3 position)
        {
            iTween.Stop(gameObject);
            // OnMoveComplete is called directly here so mIsMoving is cleared when a running tween
            // is cut short.
            if (mIsMoving) OnMoveComplete();

            // Depth depends on drag state: dragZ while dragging, normalZ otherwise, on top of the
            // given position.
            transform.localPosition = position + new Vector3(0, 0, isDragging ? dragZ : normalZ);
        }

        public void MoveToItem(int row, int col, int strength)
        {
            // A mover first takes on the target cell's row and column, which moves its origin
            // through OnReplaced; the tween then goes to that cell's position at dragZ depth.
            if (mover)
                MoverMoved(row, col);

            Vector3 dst = mGrid.GetOriginPosition(row, col);
            if (mover)
                dst.z += dragZ;

            MoveToPosition(dst, strength);
        }

        public void MoveToPosition(Vector3 position)
        {
            MoveToPosition(position, 0);
        }

        public void MoveToPosition(Vector3 position, int strength)
        {
            mIsMoving = true;

            // Only move tweens are stopped, so a new move replaces a running one without cutting
            // other tweens.
            iTween.Stop(gameObject, "move");

            // The oncomplete message goes to this object, reaching OnMoveComplete and clearing
            // isMoving.
            iTween.MoveTo(gameObject, iTween.Hash("position", position,
                                                    "islocal", true,
                                                    "time", UnityEngine.Random.Range(iTweenTime.x, iTweenTime.y),
                                                    "easeType", iTweenEaseType.ToString(),
                                                    "oncomplete", "OnMoveComplete",
                                                    "oncompletetarget", gameObject));
        }

        protected virtual void OnMoveComplete()
        {
            mIsMoving = false;
        }

        bool mIsMoving;
        public bool isMoving
        {
            get { return mIsMoving; }
        }

        RectTransform mRectTransform = null;

        public RectTransform rectTransform
        {
            get
            {
                if (!mRectTransform)
                    mRectTransform = GetComponent<RectTransform>();
                return mRectTransform;
            }
        }

        protected virtual void OnPressItem(bool pressed) {}
        protected virtual void OnPress(bool pressed)
        {
            // While the grid ignores input, neither the release handling nor OnPressItem runs.
            if (mGrid.ignoreInput)
                return;
            else if (!pressed)
            {
                // On release, a drag ends with the grid asked to drop the item with no target, and
                // a release without a drag is reported as the end of a scroll. Either way
                // mEndDragging is reset so the next press can drag again.
                if (mIsDragging)
                {
                    mIsDragging = false;
                    mGrid.OnDropItem(this, null);
                }
                else
                {
                    mGrid.OnScrollEnd(this);
                }

                mEndDragging = false;
            }
            OnPressItem(pressed);
        }

        /// <summary>
        /// Entry for clicks raised from code; passes null event data through the same ignoreInput
        /// check.
        /// </summary>
        public void OnClickItem()
        {
            OnClick(null);
        }

        protected virtual void OnClickItem(PointerEventData eventData) {}
        public virtual void OnClick(PointerEventData eventData)
        {
            if (mGrid.ignoreInput)
                return;

            OnClickItem(eventData);
        }

        protected virtual void OnDrag(Vector2 delta)
        {
            if (mGrid.ignoreInput)
                return;
            if (mGrid == null || !draggable || mEndDragging)
                return;

            // if mover is not draggable, check gridItem's drag policy
            if (!mover && !mGrid.itemDraggable)
                return;

            // The grid converts the raw delta before it is added to the offset.
            OnDragItem(mGrid.CalcScreenPoint(delta));
        }

        private Direction GetDirection(Vector2 delta)
        {
            // Picks the dominant axis, with x winning ties, so it never returns None: (3, -3)
            // gives Right and (0, 0) gives Left.
            if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
            {
                if (delta.x > 0)
                    return Direction.Right;
                else
                    return Direction.Left;
            }
            else
            {
                if (delta.y > 0)
                    return Direction.Up;
                else
                    return Direction.Down;
            }
        }

        protected bool GetReplaceDirection(ref GridItem.Direction dir)
        {
            // Reports a direction once the offset passes half an item size, checking x before y:
            // with itemSize.x 100, an offset of (51, 80) gives Right. Inside the half-size box it
            // returns false and leaves dir unchanged.
            if (mDraggingOffset.x > mGrid.itemSize.x * 0.5f)
                dir = Direction.Right;
            else if (mDraggingOffset.x < -mGrid.itemSize.x * 0.5f)
                dir = Direction.Left;
            else if (mDraggingOffset.y > mGrid.itemSize.y * 0.5f)
                dir = Direction.Up;
            else if (mDraggingOffset.y < -mGrid.itemSize.y * 0.5f)
                dir = Direction.Down;
            else
                return false;

            return true;
        }

        public void SetDraggable(bool drag)
        {
            draggable = drag;
        }

        /// <summary>
        /// Locks the move to one axis. If IsDraggableTo rejects the neighbouring cell in that
        /// direction, the direction becomes None and the item stays at its origin; otherwise only
        /// that axis of the offset is kept, clamped to one item size. With itemSize (100, 100),
        /// offset (130, 20) gives Right and a move of (100, 0).
        /// </summary>
        private void DragDirection()
        {
            if (mDirection == Direction.None)
                mDirection = GetDirection(mDraggingOffset);

            Vector2 dir = directions[(int)mDirection];
            
            if (!IsDraggableTo(row - (int)dir.y, column + (int)dir.x))
                mDirection = Direction.None;

            mDraggingMove = (Vector3)mDraggingOffset;

            if (mDirection == Direction.Up || mDirection == Direction.Down)
            {
                mDraggingMove.x = 0;
                mDraggingMove.y = Mathf.Clamp(mDraggingMove.y, -mGrid.itemSize.y, mGrid.itemSize.y);
            }
            else if (mDirection == Direction.Left || mDirection == Direction.Right)
            {
                mDraggingMove.y = 0;
                mDraggingMove.x = Mathf.Clamp(mDraggingMove.x, -mGrid.itemSize.x, mGrid.itemSize.x);
            }
            else
            {
                mDraggingMove = Vector3.zero;
            }
        }

        /// <summary>
        /// Spends the buffer on each axis. A drag in the buffer's direction is absorbed until the
        /// buffer runs out: buffer 40 and offset 5 give buffer 35 and offset 0, while buffer 40 and
        /// offset 50 give buffer 0 and offset 10. A drag the other way drops the buffer at once and
        /// returns it to the offset: buffer 40 and offset -5 give offset -45.
        /// </summary>
        private void CalcDragBuffer()
        {
            if (mDraggingBuffer.x * mDraggingOffset.x < 0.0f)
            {
                mDraggingOffset.x -= mDraggingBuffer.x;
                mDraggingBuffer.x = 0.0f;
            }
            else if (mDraggingBuffer.x != 0)
            {
                float d = mDraggingBuffer.x - mDraggingOffset.x;
                float dMin = Mathf.Min(0.0f, d);
                float dMax = Mathf.Max(0.0f, d);

                bool positive = mDraggingBuffer.x > 0.0f;
                mDraggingBuffer.x = positive ? dMax : dMin;
                mDraggingOffset.x = -(positive ? dMin : dMax);
            }

            if (mDraggingBuffer.y * mDraggingOffset.y < 0.0f)
            {
                mDraggingOffset.y -= mDraggingBuffer.y;
                mDraggingBuffer.y = 0.0f;
            }
            else if (mDraggingBuffer.y != 0)
            {
                float d = mDraggingBuffer.y - mDraggingOffset.y;
                float dMin = Mathf.Min(0.0f, d);
                float dMax = Mathf.Max(0.0f, d);

                bool positive = mDraggingBuffer.y > 0.0f;
                mDraggingBuffer.y = positive ? dMax : dMin;
                mDraggingOffset.y = -(positive ? dMin : dMax);
            }
        }

        /// <summary>
        /// Each call adds the converted delta to the offset; the first call after a drag ends
        /// starts a new drag with offset and buffer cleared.
        /// </summary>
        public virtual void OnDragItem(Vector2 delta)
        {
            if (!mIsDragging)
            {
                mIsDragging = true;
                mDraggingOffset = Vector2.zero;
                mDraggingBuffer = Vector2.zero;
            }

            mDraggingOffset += delta;
                
            // The direction comes from the offset before the buffer is spent.
            mDirection = GetDirection(mDraggingOffset);

           CalcDragBuffer();

            if (!mGrid.dragFree)
            {
                DragDirection();
            }
            else
            {
                mDraggingMove = (Vector3)mDraggingOffset;
            }

            if (!mover)
                mDraggingMove.z += dragZ;

            transform.localPosition = mOriginPosition + mDraggingMove; 

            // With dragInList, x and y are kept inside the grid's bounds and z is left as it is.
            if (mGrid.dragInList)
            {
                transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x,
                    mGrid.gridBounds.min.x, mGrid.gridBounds.max.x),
                    Mathf.Clamp(transform.localPosition.y,
                    mGrid.gridBounds.min.y, mGrid.gridBounds.max.y),
                    transform.localPosition.z);
            }

            OnPostDragItem(delta);
        }

        protected virtual void OnPostDragItem(Vector2 delta)
        {
            // A non-mover only reports the drag. A mover looks up the cell its position lies over;
            // if GetItemData fails, its row and column stay as they were. The grid hears
            // OnDragMover either way.
            if (!mover)
            {
                mGrid.OnDragItem(this, delta);
            }
            else
            {
                int r, c;
                GridItemData data;
                if (mGrid.GetItemData(transform.localPosition, out r, out c, out data))
                {
                    if (row != r || column != c)
                    {
                        MoverMoved(r, c);
                    }
                }
                mGrid.OnDragMover(this, delta);
            }
        }

        /// <summary>
        /// Does nothing when the cell is unchanged. Otherwise the data's row and column are updated
        /// first, because OnReplaced reads the new cell, and the grid is then told the old one.
        /// </summary>
        protected virtual void MoverMoved(int r, int c)
        {
            if (row != r || column != c)
            {
                int oldRow = row;
                int oldColumn = column;

                itemData.row = r;
                itemData.column = c;

                OnReplaced(oldRow, oldColumn);

                mGrid.MoverMoved(this, oldRow, oldColumn);
            }
        }

        /// <summary>
        /// Acts only during a drag: it stops the drag, blocks further drag events until release,
        /// and tweens back to the origin.
        /// </summary>
        public void EndDrag()
        {
            if (mIsDragging)
            {
                mEndDragging = true;
                mIsDragging = false;
                MoveToPosition(mOriginPosition);
            }
        }

        /// <summary>
        /// Moves the origin to the item's current row and column; the callers here pass the
        /// previous cell as arguments. During a drag, the offset is shifted by the origin change so
        /// the item stays under the pointer: with item size 100 and an offset of 60 to the right,
        /// moving one cell right leaves -40. With dragSnap, that remainder on the locked axis goes
        /// into the buffer and the offset is zeroed, so the item sits in the new cell until the
        /// buffer is spent.
        /// </summary>
        public virtual void OnReplaced(int row, int col)
        {
            Vector3 dst = mGrid.GetOriginPosition(this.row, column);
            if (mover)
                dst.z += dragZ;

            if (isDragging)
            {
                mDraggingOffset.x -= dst.x - mOriginPosition.x;
                mDraggingOffset.y -= dst.y - mOriginPosition.y;

                if (dragSnap)
                {
                    if (mDirection == Direction.Up || mDirection == Direction.Down)
                    {
                        mDraggingBuffer.y += -mDraggingOffset.y;
                        mDraggingOffset.y = 0.0f;
                    }
                    else if (mDirection == Direction.Left || mDirection == Direction.Right)
                    {
                        mDraggingBuffer.x += -mDraggingOffset.x;
                        mDraggingOffset.x = 0.0f;
                    }
                }
            }

            mOriginPosition = dst;
        }

        protected virtual void UpdateItem()
        {
            this.UpdateData();
        }
        protected virtual void InitItem() {}
        protected virtual void ReleaseItem() {}

        /// <summary>
        /// Hook for DragDirection; every neighbour is allowed by default.
        /// </summary>
        public virtual bool IsDraggableTo(int row, int col)
        {
            return true;
        }
    }
}
