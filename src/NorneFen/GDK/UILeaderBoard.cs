/*
 * A leaderboard grid whose name and start rank are observable. Changing boardName rebuilds the
 * whole list. Changing startRank scrolls to that rank without rebuilding. Both setters act only
 * when the value really changes.
 */
using UnityEngine;
using NorneFen.Grid;
using NorneFen.UI;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UILeaderBoard")]
    public class UILeaderBoard : NorneFen.Grid.Grid 
    {
        [SerializeField]
        int _startRank = 0;
        [SerializeField]
        string _boardName = string.Empty;

        [DataObservable]
        public string boardName 
        {
            get { return _boardName; }
            set 
            {
                if (this.CheckUpdateData("boardName", ref _boardName, value))
                    RefreshBoard();
            }
        }

        [DataObservable]
        public int startRank 
        {
            get { return _startRank; }
            set 
            {
                if (this.CheckUpdateData("startRank", ref _startRank, value))
                    RefreshPage();
            }
        }

        public virtual void RefreshBoard()
        {
            ClearList();
            InitList();
        }

        public virtual void RefreshPage()
        {
            // Does nothing until the grid has an item camera.
            if (!itemCamera) return;
            // Ranks start at 1 and item indices at 0, so startRank 5 scrolls to item 4.
            MoveToItem(startRank - 1, 0f, true);
        }
    }
}
