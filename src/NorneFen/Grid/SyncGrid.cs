/*
 * Loads grid data in blocks of requestCount indexes. RequestSyncList rounds an index down to its
 * block start, skips blocks already pending, records the block, shows a waiting indicator,
 * optionally pauses the grid camera and calls the OnRequestSyncList hook. A subclass reports back
 * through OnSyncListResult, which undoes those steps and, on failure, opens a localized error
 * dialog when syncErrorKey is set. SyncGridItem requests its block when it is bound without loaded
 * data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.Grid
{
    public class SyncGrid : Grid
    {
        public bool blockOnSync;
        public int requestCount = 20;
        public string syncErrorKey;

        private HashSet<int> mRequestingIndexes = new HashSet<int>();
        private int mSyncCount;
        public int syncCount
        {
            get { return mSyncCount; }
        }

        public bool isRequesting
        {
            get
            {
                return mRequestingIndexes.Count != 0;
            }
        }

        protected override void Start()
        {
            base.Start();

            RequestSyncList(0);
        }

        public virtual int SequenceToIndex(int seq)
        {
            return seq;
        }

        public virtual int IndexToSequence(int index)
        {
            return index;
        }

        public void RequestSyncList(int index)
        {
            // With requestCount 20, index 45 gives 40.
            index = index - index % requestCount;

            // requestCount must not be zero, since the rounding above takes the index modulo it.
            if (IsRequestingList(index))
                return;

			// The waiting key uses the block start, matching the EndWaiting key in
			// OnSyncListResult.
			if (ManagerBase<NorneFen.UI.DialogManager>.instance)
				ManagerBase<NorneFen.UI.DialogManager>.instance.StartWaiting("SyncList_" + index, 0.0f);

            mRequestingIndexes.Add(index);


            if (blockOnSync && gridCamera)
                gridCamera.isPaused = true;

            OnRequestSyncList(IndexToSequence(index), requestCount);
        }

        protected virtual void OnRequestSyncList(int syncSeq, int requestCount) {}

        public bool IsRequestingList(int index)
        {
            // A block covers requestCount indexes from its start: with 20 and block 40 pending, 40
            // through 59 match.
            foreach (int v in mRequestingIndexes)
            {
                if (index >= v && index < v + requestCount)
                    return true;
            }

            return false;
        }

        protected void OnSyncListResult(int syncSeq, string error)
        {
            int index = SequenceToIndex(syncSeq);
            
			if (ManagerBase<NorneFen.UI.DialogManager>.instance)
				ManagerBase<NorneFen.UI.DialogManager>.instance.EndWaiting("SyncList_" + index);

            // The result's sequence must map back to the recorded block start, or the block stays
            // pending and isRequesting stays true.
            mRequestingIndexes.Remove(index);

            // The camera is unpaused even if other blocks are still pending.
            if (blockOnSync && gridCamera)
                gridCamera.isPaused = false;

            if (string.IsNullOrEmpty(error))
            {
            }
            else
            {
                if (!string.IsNullOrEmpty(syncErrorKey))
                {
					NorneFen.UI.DlgCommon dlg = ManagerBase<NorneFen.UI.DialogManager>.instance.OpenCommonDialog();
                    dlg.title = string.Empty;
                    dlg.text = LocalizationManager.instance.Format(syncErrorKey, error);
                }
            }
        }
    }

    public abstract class SyncGridItem : GridItem
    {
        protected SyncGrid mSyncGrid;

        public abstract bool isLoaded
        {
            get;
        }

        protected override void InitItem()
        {
            base.InitItem();

            mSyncGrid = mGrid as SyncGrid;

            // Uses the unpaged index; an item whose block is already pending makes no request.
            if (!isLoaded && !mSyncGrid.IsRequestingList(itemData.index))
                mSyncGrid.RequestSyncList(index);
        }
    }
}
