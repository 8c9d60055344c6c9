/*
 * Opens a panel with one UIOption, made from a template, for every registered option except those
 * named in excludeOptions. The entries follow optionOrder because allOptions is sorted, and
 * closing the panel destroys them. Each opening closes first, so repeated opens never duplicate
 * entries.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.UI;

namespace NorneFen
{
    public class UIOptions : DataContainer
    {
        public UIOption optionTemplate;

        public List<string> excludeOptions = new List<string>();

        List<UIOption> mOptions = new List<UIOption>();
        bool mIsOpened = false;

        #region DataBinding
        [DataObservable] public bool isOpened
        {
            get { return mIsOpened; }
            private set { this.CheckUpdateData("isOpened", ref mIsOpened, value); }
        }
        #endregion

        #region OnCall Method
        protected virtual void Awake()
        {
            // saving template game object
            if (optionTemplate) // true if not template itself   
                optionTemplate.gameObject.SetActive(false);
        }
        #endregion

        #region DataFunction Method
        [DataFunction]
        public void OpenOptions()
        {
            CloseOptions();

            LogMon.Log("UIOptions.OpenOptions()");

            isOpened = true;

            foreach (var item in ManagerBase<OptionManager>.instance.allOptions)
            {
                // Exclusion compares names exactly.
                if (excludeOptions.IndexOf(item.optionName) >= 0) continue;

                UIOption uioption = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UIOption>(optionTemplate, null, true);
                // Only the name is set; the UIOption finds its option through OptionManager in its
                // own Start.
                uioption.optionName = item.optionName;

                uioption.gameObject.SetActive(true);

                mOptions.Add(uioption);
            }
        }

        [DataFunction]
        public void CloseOptions()
        {
            LogMon.Log("UIOptions.CloseOptions()");

            // isOpened is cleared before the entries are torn down, and the list is emptied so the
            // next open starts fresh.
            isOpened = false;

            foreach (var option in mOptions) ObjectCacheManager.Destroy(option.gameObject);
            mOptions.Clear();
        }

        [DataFunction]
        public void ToggleOptions()
        {
            if (!isOpened) OpenOptions();
            else CloseOptions();
        }
        #endregion
    }
}
