/*
 * Ties a set of Toggles into one ToggleGroup and shows each tab's panels only while its Toggle is
 * on. Awake finds or adds the group, registers each Tab with its index, and activates the first
 * Toggle that is already on. Turning a Toggle on calls ActivateTab, which hides the other tabs'
 * panels, shows the chosen tab's panels, turns its Toggle on and raises onChangeTab. A guard flag
 * drops the nested call that this Toggle change causes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI {
    //================================================================================
    // ToggleTabs
    // toggle tab manager
    //================================================================================
    public class ToggleTabs : MonoBehaviour {
        [Serializable]
        public class Tab {
            public Toggle toggle;
            public List<GameObject> panelList = new List<GameObject>();

            public ToggleTabs parent { get; set; }
            public int index { get; set; }

            //------------------------------------------------------------
            // public function
            //------------------------------------------------------------
            public void Setup(ToggleTabs parent, int index) {
                // A tab without a Toggle is never wired, and Toggle(bool) also returns early for
                // it, so its panels are left as they are.
                if (!toggle) {
                    return;
                }
                this.parent = parent;
                this.index = index;

                toggle.group = parent.toggleGroup;
                toggle.onValueChanged.AddListener(OnChangeToggle);
            }
            public void Toggle(bool isOn) {
                if (!toggle) {
                    return;
                }

                for (int i=0; i<panelList.Count; ++i) {
                    if (panelList[i])
                        panelList[i].SetActive(isOn);
                }
                // This only switches the Toggle on, never off; the ToggleGroup turns the others
                // off. Setting isOn fires OnChangeToggle, which reaches ActivateTab while its
                // guard is still set.
                if (isOn && !toggle.isOn) {
                    toggle.isOn = isOn;
                }
            }

            //------------------------------------------------------------
            // internal function
            //------------------------------------------------------------
            void OnChangeToggle(bool isOn) {
                // Only turning on reacts; a Toggle switched off by the group leaves panel hiding
                // to ActivateTab.
                if (isOn) {
                    parent.ActivateTab(index);
                }
            }
        }

        //------------------------------------------------------------
        // Variable
        //------------------------------------------------------------
        public EventDelegates1<ToggleTabs> onChangeTab = new EventDelegates1<ToggleTabs>();
        public List<Tab> tabList = new List<Tab>();
        public ToggleGroup toggleGroup { get; private set; }

        public int activeTabIndex { get; private set; }

        public bool debug;
        bool mIsSettingTab = false;

        //------------------------------------------------------------
        // Unity
        //------------------------------------------------------------
        protected virtual void Awake() {
            // The group must exist before the tabs are set up, because Setup assigns it to each
            // Toggle.
            toggleGroup = GetComponent<ToggleGroup>();
            if (!toggleGroup) {
                toggleGroup = gameObject.AddComponent<ToggleGroup>();
            }
            for (int i=0; i<tabList.Count; ++i) {
                tabList[i].Setup(this, i);
            }
            for (int i=0; i<tabList.Count; ++i) {
                // Only the first Toggle already on is used. If none is on, all panels stay as they
                // are and activeTabIndex stays 0.
                if (tabList[i].toggle && tabList[i].toggle.isOn) {
                    ActivateTab(i);
                    break;
                }
            }
        }
        
        //------------------------------------------------------------
        // public function
        //------------------------------------------------------------
        public void ActivateTab(int tabIndex) {
            if (debug) {
                LogMon.Log($"ToggleTabs.ActivateTab() : TabIndex({tabIndex})", this);
            }

            // Calls made while a tab is being set are dropped, along with their onChangeTab.
            if (mIsSettingTab) {
                return;
            }
            mIsSettingTab = true;

            activeTabIndex = tabIndex;
            for (int i=0; i<tabList.Count; ++i) {
                // Panels of every other tab are deactivated first, so panels shared with the active tab end up enabled.
                if (i != activeTabIndex)
                    tabList[i].Toggle(false);
            }
            // An out-of-range index hides every tab's panels and shows none, but it is still
            // stored and reported.
            if (activeTabIndex >= 0 && activeTabIndex < tabList.Count)
                tabList[activeTabIndex].Toggle(true);
            mIsSettingTab = false;

            onChangeTab.Invoke(this);
        }
    }
	
}
