/*
 * Holds a grid cell's model state: its current row and column, the cell it started from, and a
 * link to the GridItem showing it, which GridItem sets and clears. _InitItem binds the grid and
 * sets both current and origin coordinates before running the InitItem and UpdateItem hooks.
 * ResetOrigin makes the current cell the new origin.
 */
using System;
using UnityEngine;

namespace NorneFen.Grid
{
    [Serializable]
    public class GridItemData
    {
        private bool mInvulnerable = false;
        public bool invulnerable
        {
            get { return mInvulnerable; }
            set { mInvulnerable = value; }
        }

        protected Grid mGrid;
        
        protected GridItem mGridItem;
        public GridItem gridItem
        {
            get { return mGridItem; }
            set { mGridItem = value; }
        }

        public int row;
        public int column;

        protected int mOriginRow;
        public int originRow
        {
            get { return mOriginRow; }
        }

        protected int mOriginColumn;
        public int originColumn
        {
            get { return mOriginColumn; }
        }

        public bool mover;

        public int index
        {
            get { return GetIndex(); }
        }

        public int pagedIndex
        {
            get { return GetIndex(true); }
        }

        protected virtual void InitItem() {}
        protected virtual void UpdateItem() {}
        protected virtual void ReleaseItem() {}

        public virtual bool IsDraggableTo(int row, int col)
        {
            return true;
        }

        public virtual void OnReplaced(int row, int col) {}

        public void _InitItem(Grid grid, int row, int column)
        {
            mGrid = grid;
            this.row = row;
            mOriginRow = row;
            this.column = column;
            mOriginColumn = column;

            InitItem();
            UpdateItem();
        }

        public void _ReleaseItem()
        {
            ReleaseItem();
        }

        public void ResetOrigin()
        {
            mOriginRow = row;
            mOriginColumn = column;
        }

        public int GetIndex(bool paged = false)
        {
            // Row-major and needs _InitItem to have set the grid. With 4 columns, row 2 column 1
            // gives 9; paged adds itemsInPage for each page before currentPage, so page 3 with 12
            // per page gives 33.
            int seq = row * mGrid.columns + column;
            if (paged)
                seq += mGrid.itemsInPage * (mGrid.currentPage - 1);
            return seq;
        }
    }
}
