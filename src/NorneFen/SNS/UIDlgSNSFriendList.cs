/*
 * Dialog that shows a user's SNS friends in a UISNSFriendList, with one tab button per CustomData
 * entry. The selected tab names the custom-data value that orders the list. Start builds the tabs,
 * selects the first, subscribes to SNSManager.onRefreshFriendList and asks SNSManager for a
 * refresh. The response fills the list, and OnCloseDialog unsubscribes and clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.SNS
{
    public class UIDlgSNSFriendList : UI.DlgCommon
    {
        [Serializable]
        public class CustomData
        {
            public string   customDataName;

            [Localization]
            [DataObservable]
            public string   labelName;
        }

        /// <summary>
        /// The user whose friends are shown; Start replaces Guid.Empty with LoginManager's
        /// selfUserId.
        /// </summary>
        public Guid userId;

        public List<CustomData>     customDataList = new List<CustomData>();

        public bool                 sendSNSInfo = true;
        public UI.ButtonBase        tabButtonTemplate;
        public UISNSFriendList      uiFriendList;
        public bool                 sortDescend;

        public EventDelegates1<LoginUser>  onClickFriend = new EventDelegates1<LoginUser>();

        protected List<UI.ButtonBase> mTabButtonList = new List<UI.ButtonBase>();

        CustomData  mSelectedCustomData = null;
        [DataObservable]
        public CustomData   selectedCustomData
        {
            get
            {
                return this.mSelectedCustomData;
            }

            set
            {
                if (this.CheckUpdateData("selectedCustomData", ref this.mSelectedCustomData, value))
                    this.OnChangedCustomData();
            }
        }

        bool mIsLoading = false;
        [DataObservable]
        public bool isLoading
        {
            get
            {
                return this.mIsLoading;
            }

            private set
            {
                this.CheckUpdateData("isLoading", ref this.mIsLoading, value);
            }
        }

        bool mIsSNSConnected = false;
        [DataObservable]
        public bool isSNSConnected
        {
            get
            {
                return this.mIsSNSConnected;
            }

            private set
            {
                this.CheckUpdateData("isSNSConnected", ref this.mIsSNSConnected, value);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // The template is only the source that tab buttons are cloned from, so it is hidden
            // here and each clone is activated in SetupTabButtons.
            if (this.tabButtonTemplate)
                this.tabButtonTemplate.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            // Tabs are built before the first selection so OnChangedCustomData can already mark
            // the selected tab.
            this.SetupTabButtons();
            this.selectedCustomData = (customDataList.Count == 0) ? null : customDataList[0];

            if (this.userId == Guid.Empty)
                this.userId = ManagerBase<LoginManager>.instance.selfUserId;

            // Subscribing before the request means a reply cannot arrive unheard; when no
            // SNSManager exists, no request is made and isLoading stays false.
            SNSManager.onRefreshFriendList.Add(this.OnResponseFriendsList);

            if (ManagerBase<SNSManager>.instance)
            {
                this.isLoading = true;
                ManagerBase<SNSManager>.instance.RefreshSNSFriendList(this.userId);
            }
        }

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            // The event is static and would otherwise keep calling this dialog after it closed.
            SNSManager.onRefreshFriendList.Remove(this.OnResponseFriendsList);

            if (this.uiFriendList)
                this.uiFriendList.ClearList();
        }

        protected virtual void OnResponseFriendsList(Guid responseUserId)
        {
            this.isLoading = false;

            var user = ManagerBase<LoginManager>.instance.GetUser(responseUserId);
            // Connected means the responding user has at least one linked SNS account; the list
            // itself is built for userId and sorted by the current tab.
            if (user == null || user.snsUsers.Count == 0)
                this.isSNSConnected = false;
            else
                this.isSNSConnected = true;

            if (this.isSNSConnected && this.uiFriendList && this.selectedCustomData != null)
                this.uiFriendList.SetupList(this.userId, null, this.CompareCustomData);
            
            // Resetting to the first tab re-sorts the list through OnChangedCustomData only when
            // the selection actually changes.
            this.selectedCustomData = (customDataList.Count > 0) ? customDataList[0] : null;
        }

        protected virtual void SetupTabButtons()
        {
            for (int i = 0; i < this.customDataList.Count; ++i)
            {
                // Each clone carries its CustomData in userData so OnClickTabButton can map a
                // click back to its entry.
                var uiTabButton = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UI.ButtonBase>(this.tabButtonTemplate);
                uiTabButton.gameObject.SetActive(true);
                uiTabButton.buttonName = this.customDataList[i].labelName;
                uiTabButton.userData = this.customDataList[i];
                uiTabButton.onClickButton.Add(this.OnClickTabButton);

                this.mTabButtonList.Add(uiTabButton);
            }
        }

        protected void ClearTabButtons()
        {
            for (int i = 0; i < this.mTabButtonList.Count; ++i)
            {
                this.mTabButtonList[i].onClickButton.Remove(this.OnClickTabButton);
                UI.UIManager.Destroy(this.mTabButtonList[i].gameObject);
            }

            this.mTabButtonList.Clear();
        }

        protected virtual void OnClickTabButton(UI.ButtonBase button)
        {
            var customData = button.userData as CustomData;
            this.selectedCustomData = customData;
        }

        protected virtual void OnChangedCustomData()
        {
            // CompareCustomData reads the selected entry, so sorting is skipped when none is
            // chosen.
            if (this.uiFriendList && this.selectedCustomData != null)
                this.uiFriendList.SortFriends(this.CompareCustomData);

            for (int i = 0; i < this.mTabButtonList.Count; ++i)
                this.mTabButtonList[i].isSelected = this.mTabButtonList[i].userData as CustomData == this.selectedCustomData;

            if (this.uiFriendList)
                this.uiFriendList.customDataName = (this.selectedCustomData == null) ? string.Empty : this.selectedCustomData.customDataName;
        }

        protected virtual int CompareCustomData(LoginUser u1, LoginUser u2)
        {
            // Entries with no value sort before any entry that has one, whatever sortDescend says.
            // Text that does not parse as a number counts as 0. Example: values "5" and "12" give
            // -1 when ascending, putting 5 first, and 1 when sortDescend is true, putting 12
            // first.
            string data1 = u1.GetSnsCustomData(this.selectedCustomData.customDataName);
            string data2 = u2.GetSnsCustomData(this.selectedCustomData.customDataName);

            if (data1 == null && data2 == null)
                return 0;
            if (data1 == null)
                return -1;
            if (data2 == null)
                return 1;

            double max;
            if (!Double.TryParse(data1, out max))
                max = 0d;

            double current;
            if (!Double.TryParse(data2, out current))
                current = 0d;

            if (max == current)
                return 0;
            else if (max > current)
                return this.sortDescend ? -1 : 1;
            else
                return this.sortDescend ? 1 : -1;
        }
    }
}
