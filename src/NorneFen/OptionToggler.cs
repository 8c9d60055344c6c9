/*
 * Drives a Toggler from an option's current value. It subscribes to the named option through
 * OptionManager when initialized and unsubscribes when destroyed. It toggles on when the option's
 * string value equals any entry in optionValues.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public class OptionToggler : Toggler
    {
        public string optionName;
        public List<string> optionValues = new List<string>();

        private IOption mOption;

        #region Properties

        public IOption option { get { return mOption; } }

        #endregion

        #region Inherited Method

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // 옵션 Delegate 추가
            ManagerBase<OptionManager>.instance.AddOptionListDelegate(optionName, OnChangeOptionList);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // 옵션 Delegate 제거
            if (ManagerBase<OptionManager>.instance)
                ManagerBase<OptionManager>.instance.RemoveOptionListDelegate(optionName, OnChangeOptionList);
        }

        #endregion

        #region Delegate Method

        protected virtual void OnChangeOptionList(IOption _option)
        {
            // The passed option is ignored and the current one is fetched by name, so the removal
            // callback, for which GetOption returns null, turns the toggle off.
            mOption = ManagerBase<OptionManager>.instance.GetOption(optionName);

            if (option == null)
            {
                Toggle(false);
                return;
            }

            string option_value = option.ToStringValue();

            bool is_selected = false;
            // Comparison is exact and case-sensitive against ToStringValue: a bool option gives
            // "True", so an entry "true" would not match.
            foreach (string str in optionValues)
            {
                if (str == option_value)
                {
                    is_selected = true;
                    break;
                }
            }

            Toggle(is_selected);
        }

        #endregion
    }
}
