/*
 * Background cell component: the grid gives it a row and column, it looks up that cell's
 * GridItemData once, names its GameObject after the cell and runs the InitBack hook.
 */
using NorneFen.UI;
using UnityEngine;

namespace NorneFen.Grid
{
    public class GridItemBack : MonoBehaviour
    {
        protected Grid mGrid;

        public GridItemData itemData;

        private int mRow;
        public int row
        {
            get { return mRow; }
        }

        private int mColumn;
        public int column
        {
            get { return mColumn; }
        }

        protected virtual void InitBack() {}
        public void _InitBack(Grid grid, int row, int column)
        {
            mGrid = grid;
            mRow = row;
            mColumn = column;

            itemData = mGrid.GetItemData(row, column);

            gameObject.name = GetType().ToString() + " (" + mRow + "," + mColumn + ")";

            InitBack();
        }
    }
}
