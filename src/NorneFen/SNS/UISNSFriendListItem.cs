/*
 * Drives one row of a paged SNS friend grid. On init it may spawn a UISNSUser child view;
 * RefreshItem then pulls the friend for its pagedIndex from the owning UISNSFriendList and passes
 * it on to the friend, the friend's first SNS user, the child view and the custom data name.
 * Clicks on the row and clicks on the child view both go back to the list, which decides
 * selection. The detail action sends a request while the list's isLoadingDetail flag is raised.
 * ReleaseItem and OnDestroy remove the child view's subscription and any pending detail callback.
 */
using System;
using System.Collections.Generic;
using NorneFen.Grid;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorneFen.SNS {
    public class UISNSFriendListItem : GridItem {
        LoginUser mSnsFriend;
        /// <summary>
        /// An empty value means InitItem creates no child UISNSUser view.
        /// </summary>
        public string uiTemplateType = string.Empty;
        /// <summary>
        /// When unset, the child view is parented under this item's own transform.
        /// </summary>
        public Transform uiTemplateParent;
        UISNSUser mUiSnsUser;
        SNSUser mSnsUser;
        string mCustomDataName;
        
        /// <summary>
        /// Null when the grid is not a UISNSFriendList, since the as-cast does not throw.
        /// </summary>
        public UISNSFriendList friendList { get { return mGrid as UISNSFriendList; } }
        
        [DataObservable]
        public LoginUser snsFriend {
            get { return mSnsFriend; }
            set {
                // Only when CheckUpdateData reports a change is isSelected republished and the
                // child view repointed. It gets the friend's first SNS user, or null when there is
                // no friend or the friend has no SNS users.
                if (this.CheckUpdateData(ref mSnsFriend, value)) {
                    this.UpdateData("isSelected", isSelected);
                    if (mUiSnsUser) {
                        if (mSnsFriend == null || mSnsFriend.snsUsers.Count == 0) {
                            mUiSnsUser.snsUser = null;
                        } else mUiSnsUser.snsUser = mSnsFriend.snsUsers[0];
                    }
                }
            }
        }
        public UISNSUser uiSnsUser { get { return mUiSnsUser; } }
        [DataObservable]
        public SNSUser snsUser {
            get { return mSnsUser; }
            set {
                if (this.CheckUpdateData(ref mSnsUser, value))
                    this.UpdateData("customDataValue", customDataValue);
            }
        }
        [DataObservable]
        public bool isSelected { get { return friendList == null || friendList.selectedSNSFriend != null && friendList.selectedSNSFriend == snsFriend; } }
        
        [DataObservable]
        public string customDataName {
            get { return mCustomDataName; }
            set {
                if (this.CheckUpdateData(ref mCustomDataName, value))
                    this.UpdateData("customDataValue", customDataValue);
            }
        }
        [DataObservable]
        public string customDataValue { get { return snsFriend == null || string.IsNullOrEmpty(customDataName)?string.Empty:snsFriend.GetSnsCustomData(customDataName); } }

        protected override void OnDestroy() {
            base.OnDestroy();
            // Drops the detail callback so a response that arrives after destruction does not
            // reach this item.
            if (NetworkManager.instance)
                NetworkManager.instance.RemoveRequestDelegate(OnResponseDetail);
        }

        public virtual void OnSelected() {}
        public virtual void OnDesSelected() {}

        protected override void InitItem() {
            base.InitItem();
            // The child view is created once per item; later InitItem calls reuse it until
            // ReleaseItem destroys it.
            if (!mUiSnsUser && !string.IsNullOrEmpty(uiTemplateType)) {
                mUiSnsUser = UIManager.instance.InstantiateUiTemplate<UISNSUser>(uiTemplateType, uiTemplateParent?uiTemplateParent:transform);
                // If instantiation fails, the error is logged and the row works without a child
                // view; on success, clicks on the view are forwarded through OnClickUser.
                if (!mUiSnsUser)
                    LogMon.LogError("UISNSFriendListItem.InitItem() error : UIManager.InstantiateUiTemplate() failed (" + uiTemplateType + ") !!!", null);
                else mUiSnsUser.onClickedUser.Add(OnClickUser);
            }
            RefreshItem();
        }

        protected override void ReleaseItem() {
            base.ReleaseItem();
            if (mUiSnsUser) {
                // The click handler is removed before the view is destroyed, and the field is
                // cleared so the next InitItem builds a fresh view.
                mUiSnsUser.onClickedUser.Remove(OnClickUser);
                UIManager.Destroy(mUiSnsUser.gameObject);
                mUiSnsUser = null;
            }
            if (NetworkManager.instance)
                NetworkManager.instance.RemoveRequestDelegate(OnResponseDetail);
        }

        public void RefreshItem() {
            // Reads the friend for this item's page slot from the list, so friendList must be set.
            snsFriend = friendList.GetSNSFriend(pagedIndex);
            if (snsFriend == null || snsFriend.snsUsers.Count == 0) snsUser = null; else snsUser = snsFriend.snsUsers[0];
            // The child view is also set here because the snsFriend setter only updates it when
            // the friend actually changes.
            if (mUiSnsUser) mUiSnsUser.snsUser = snsUser;
            customDataName = friendList.customDataName;
            // Republishes every observable value after the single updates above.
            this.UpdateData();
        }

        protected override void OnClickItem(PointerEventData eventData) {
            // The list, not the item, decides what a click does to selection.
            friendList.OnClickItem(this);
        }

        protected virtual void OnClickUser(UISNSUser uiTemplateRef) {
            friendList.OnClickItem(this);
        }

        public virtual void OnClickDetail() {
            // Nothing is sent without the user's own id or a friend on this row.
            if (friendList.selfUserId == Guid.Empty || snsFriend == null) return;
            // Raised before sending; OnResponseDetail lowers it again.
            friendList.isLoadingDetail = true;
            SNSFriendDetailRequest.Send(friendList.selfUserId, snsFriend.userId, OnResponseDetail);
        }

        protected virtual void OnResponseDetail(RequestPacket request, ResponsePacket response) {
            // A response can come in several packets, so the loading flag is cleared only with the
            // last one.
            if (response.isLastPacket)
                friendList.isLoadingDetail = false;
        }
    }
}
