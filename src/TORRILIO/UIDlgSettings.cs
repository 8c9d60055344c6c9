/*
 * Runs the settings dialog. It maps the graphics-quality slider to OptionManager's quality value,
 * shows the signed-in social-platform users, and keeps the selected tab. Awake sets the slider
 * range, syncs the user displays from every platform and subscribes to login and tab changes;
 * OnDestroy removes those subscriptions. The tab choice is kept in a static field, so the dialog
 * reopens on the last tab used.
 */
using NorneFen;
using NorneFen.SNS;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace TORRILIO
{
    public class UIDlgSettings : DlgCommon
    {
        public ToggleTabs toggleTabs;
        public Slider sliderGraphicQuality;

        public UISNSUser facebookUser;
        public UISNSUser socialPlatformUser;

        /// <summary>
        /// Static, so it persists across dialog instances for the rest of the session.
        /// </summary>
        public static SettingCategory settingCategory = SettingCategory.Game;

        protected override void Awake()
        {
            base.Awake();

            if (sliderGraphicQuality)
            {
                sliderGraphicQuality.minValue = 1f;
                sliderGraphicQuality.maxValue = OptionManager.instance.maxQualityValue;
                sliderGraphicQuality.wholeNumbers = true;
            }

            // Syncs the displays from platforms that are already signed in. Later changes arrive
            // through the subscribed callback.
            for (int i = 0; i < SNSManager.instance.platformComponents.Count; ++i)
            {
                ISNSPlatformBase snsPlatform = SNSManager.instance.platformComponents[i] as ISNSPlatformBase;
                if (snsPlatform != null)
                {
                    OnChangeSNSLogin(snsPlatform);
                }
            }
            SNSManager.onChangeLoginStatus.Add(OnChangeSNSLogin);
            if (toggleTabs)
            {
                toggleTabs.onChangeTab.Add(OnChangeTab);
            }
        }

        protected override void Start()
        {
            base.Start();
            SetCategory(settingCategory);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SNSManager.onChangeLoginStatus.Remove(OnChangeSNSLogin);
            if (toggleTabs)
            {
                toggleTabs.onChangeTab.Remove(OnChangeTab);
            }
        }

        protected virtual void OnChangeSNSLogin(ISNSPlatformBase snsPlatform)
        {
            if (facebookUser && snsPlatform.snsType == "Facebook")
            {
                facebookUser.snsUser = snsPlatform.localUser;
            }

            // Any SNSSocialPlatform fills this slot, so when there are several, the last one
            // reported wins.
            if (socialPlatformUser && snsPlatform is SNSSocialPlatform)
            {
                socialPlatformUser.snsUser = snsPlatform.localUser;
            }
        }

        protected virtual void OnChangeTab(ToggleTabs toggleTabs)
        {
            // The tab index is cast straight to the enum, so tab order must match SettingCategory
            // order.
            settingCategory = (SettingCategory)toggleTabs.activeTabIndex;
        }

        private void SetCategory(SettingCategory category)
        {
            settingCategory = category;
            toggleTabs.ActivateTab((int)category);
        }

        /// <summary>
        /// The slider uses whole numbers from 1 to maxQualityValue, so the cast to int keeps the
        /// exact step.
        /// </summary>
        public void OnSliderGraphicQuality()
        {
            OptionManager.instance.qualityValue = (int) sliderGraphicQuality.value;
        }

        /// <summary>
        /// Steps the quality value directly, without reading the slider. Any limits come from
        /// OptionManager.
        /// </summary>
        public void OnGraphicQualityDecrease()
        {
            OptionManager.instance.qualityValue -= 1;
        }

        public void OnGraphicQualityIncrease()
        {
            OptionManager.instance.qualityValue += 1;
        }
    }
}
