/*
 * A GridItem that skips the grid's ignoreInput and itemDraggable checks and, while dragged, takes
 * the row and column of whichever cell its position lies over, then notifies the grid. MoveTo
 * resets its resting position to a cell and either jumps or tweens there.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace NorneFen.Grid
{
    public class GridMover : GridItem
    {
        protected override void OnDrag(Vector2 delta)
        {
            if (!draggable || mEndDragging)
                return;

            OnDragItem(mGrid.CalcScreenPoint(delta));
        }

        protected override void OnPostDragItem(Vector2 delta)
        {
            int r, c;
            GridItemData data;
            if (mGrid.GetItemData(mTransform.localPosition, out r, out c, out data))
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
            mGrid.OnDragMover(this, delta);
        }

        public void MoveTo(int row, int col, bool immediate)
        {
            // Changes only the position, not itemData's row and column, and adds no dragZ.
            mOriginPosition = mGrid.GetOriginPosition(row, col);
            if (immediate)
                SetPosition(mOriginPosition);
            else
                MoveToPosition(mOriginPosition);
        }
    }
}
