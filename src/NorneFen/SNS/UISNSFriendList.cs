/*
 * Grid that shows the LoginUser entries in snsFriends, one UISNSFriendListItem per visible cell.
 * SetupList fills snsFriends from a user's friend list with an optional filter and sort, then
 * rebuilds. Once the grid is initialized, adding or removing one friend rebuilds the whole grid,
 * while SortFriends only refreshes the visible items. Selection is stored here, and the setter has
 * visible items republish their isSelected binding.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.SNS
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UISNSFriendList")]
    public class UISNSFriendList : NorneFen.Grid.Grid
    {
        /// <summary>
        /// Filter for SetupList: returning false leaves the friend out.
        /// </summary>
        public delegate bool IsInList(LoginUser snsFriend);

        public List<LoginUser>      snsFriends = new List<LoginUser>();

        public bool                 initListOnStart = true;
        public bool                 includeSelfUser = true;

        public EventDelegates1<UISNSFriendListItem>    onClickItem = new EventDelegates1<UISNSFriendListItem>();
        public EventDelegates1<UISNSFriendList> onSelectedSNSFriend = new EventDelegates1<UISNSFriendList>();

        public Guid     selfUserId
        {
            get;
            protected set;
        }
        
        LoginUser   mSelectedSNSFriend   = null;
        [DataObservable]
        public LoginUser    selectedSNSFriend
        {
            get
            {
                return this.mSelectedSNSFriend;
            }

            set
            {
                if (!this.CheckUpdateData("selectedSNSFriend", ref this.mSelectedSNSFriend, value))
                    return;

                // Each visible item republishes its isSelected value so bound views pick up the
                // new selection.
                if (this.mVisibleItems != null)
                {
                    for (int i = 0; i < this.mVisibleItems.Count; ++i)
                    {
                        var item = this.mVisibleItems[i] as UISNSFriendListItem;
                        if (item)
                            item.UpdateData("isSelected", item.isSelected);
                    }
                }

                this.onSelectedSNSFriend.Invoke(this);
            }
        }

        string mCustomDataName  = null;
        [DataObservable]
        public string   customDataName
        {
            get
            {
                return this.mCustomDataName;
            }

            set
            {
                if (this.CheckUpdateData("customDataName", ref this.mCustomDataName, value))
                    this.OnChangeCustomDataName();
            }
        }

        bool mIsLoadingDetail = false;
        [DataObservable]
        public bool    isLoadingDetail
        {
            get
            {
                return this.mIsLoadingDetail;
            }

            set
            {
                this.CheckUpdateData("isLoadingDetail", ref this.mIsLoadingDetail, value);
            }
        }

        protected override void Start()
        {
            base.Start();

            if (this.initListOnStart)
                this.InitList();
        }

        public LoginUser GetSNSFriend(int index)
        {
            // Negative or past-the-end indexes return null instead of throwing.
            if (this.snsFriends.Count <= index || index < 0)
                return null;

            return this.snsFriends[index];
        }

        public UISNSFriendListItem FindLoginUser(Predicate<LoginUser> predicate)
        {
            // Only items that are currently visible are searched, not the whole snsFriends list; a
            // null predicate matches the first visible item that has a friend.
            for (int i = 0; i < this.mVisibleItems.Count; ++i)
            {
                UISNSFriendListItem item = this.mVisibleItems[i] as UISNSFriendListItem;
                if (!item || item.snsFriend == null)
                    continue;

                if (item.snsFriend == null)
                    continue;

                if (predicate == null || predicate(item.snsFriend))
                    return item;
            }

            return null;
        }

        public void FindLoginUsers(Predicate<LoginUser> predicate, List<UISNSFriendListItem> items)
        {
            // Matching items are appended to the caller's list, which is not cleared first.
            for (int i = 0; i < this.mVisibleItems.Count; ++i)
            {
                UISNSFriendListItem item = this.mVisibleItems[i] as UISNSFriendListItem;
                if (!item || item.snsFriend == null)
                    continue;

                if (item.snsFriend == null)
                    continue;

                if (predicate == null || predicate(item.snsFriend))
                    items.Add(item);
            }
        }

        public void AddSNSFriend(LoginUser snsFriend)
        {
            this.snsFriends.Add(snsFriend);

            // Before the grid is initialized the friend is only stored; InitList later sizes the
            // grid from snsFriends.
            if (this.listInitialized)
            {
                this.ClearList();
                this.InitList();
            }
        }

        public void RemoveSNSFriend(LoginUser snsFriend)
        {
            if (!this.snsFriends.Remove(snsFriend))
                return;

            if (this.listInitialized)
            {
                this.ClearList();
                this.InitList();
            }
        }

        public void SetupList(Guid userId, IsInList isInList, Comparison<LoginUser> comparison)
        {
            this.snsFriends.Clear();
            this.selfUserId = userId;
            // The list is emptied and selfUserId set before the lookup, so an unknown user leaves
            // snsFriends empty and the grid is not rebuilt.
            var loginUser = ManagerBase<LoginManager>.instance.GetUser(userId, false);
            if (loginUser == null)
                return;

            // The user is added ahead of the friends but is then sorted with them, so it need not
            // stay first.
            if (this.includeSelfUser)
                this.snsFriends.Add(loginUser);

            for (int i = 0; i < loginUser.friendList.Count; ++i)
            {
                var snsFriend = loginUser.friendList[i];
                if (isInList != null && isInList(snsFriend) == false)
                    continue;

                this.snsFriends.Add(snsFriend);
            }

            // List.Sort is not stable, so entries the comparison rates equal may change order
            // between calls.
            this.snsFriends.Sort(comparison);

            if (this.listInitialized)
                this.ClearList();

            this.InitList();
        }

        public void SortFriends(Comparison<LoginUser> comparison)
        {
            this.snsFriends.Sort(comparison);
            // Returns to the first page; visible items are refreshed in place rather than
            // recreated.
            this.currentPage = 1;

            if (this.listInitialized)
                this.RefreshList();
        }

        public override void ClearList(bool isBeingDestroyed = false)
        {
            // Selection is dropped before the base class removes the items.
            this.selectedSNSFriend = null;

            base.ClearList(isBeingDestroyed);
        }

        public override void InitList()
        {
            // The grid is sized from snsFriends before the base class builds items, and the
            // selection is then reset so no earlier friend stays selected.
            this.SetupSize(this.snsFriends.Count);

            base.InitList();

            this.selectedSNSFriend = null;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        public void RefreshList()
        {
            foreach (var item in this.mVisibleItems)
                ((UISNSFriendListItem)item).RefreshItem();
        }

        public virtual void OnClickItem(UISNSFriendListItem item)
        {
            this.onClickItem.Invoke(item);
        }

        protected virtual void OnChangeCustomDataName()
        {
            // Pushes the new name to each visible item; items created later do not receive it from
            // this method.
            for (int i = 0; i < this.mVisibleItems.Count; ++i)
            {
                var item = this.mVisibleItems[i] as UISNSFriendListItem;
                if (item)
                    item.customDataName = this.customDataName;
            }
        }
    }
}
