/*
 * Shows one named option as a data-bound UI element. It subscribes to OptionManager in Start and
 * fetches its option by name again on every callback. Each time the option reference changes, it
 * destroys its selection items and hides itself when the option is missing or invisible. Otherwise
 * it builds one UIOptionItem per selection value from a template. The DataFunction methods write
 * new values into the option and then publish optionValue through UpdateData.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen.UI;

namespace NorneFen
{
    public class UIOption : DataContainer
    {
        public UIOptionItem selectionTemplate;
        public bool showSelections = false;

        #region DataBinding
        public string optionName = string.Empty;
        IOption mOption;
        #endregion

        protected List<UIOptionItem> mSelections = new List<UIOptionItem>();

        #region DataProperties
        [DataObservable] public IOption option
        {
            get { return mOption; }
            set
            {
                // OnChangeOption runs only when CheckUpdateData returns true.
                if (this.CheckUpdateData("option", ref mOption, value))
                    OnChangeOption();
            }
        }
        #endregion

        #region OnCall Method
        protected virtual void Awake()
        {
            // saving template game object
            if (selectionTemplate) // true if not template itself   
                selectionTemplate.gameObject.SetActive(false);
        }

        protected virtual void Start()
        {
            // The callback fires at once if the option is already registered, so the view is built
            // without waiting for a change.
            ManagerBase<OptionManager>.instance.AddOptionListDelegate(optionName, OnChangeOptionList);
        }
        #endregion

        #region Delegate Method
        protected virtual void OnChangeOptionList(IOption _option)
        {
            option = ManagerBase<OptionManager>.instance.GetOption(optionName);
        }

        /// <summary>
        /// IOption 값 변경 이벤트
        /// </summary>
        protected virtual void OnChangeOption()
        {
            // Old items are destroyed first, so each rebuild starts empty, even when the result is
            // hidden.
            foreach (var item in mSelections) UIManager.Destroy(item.gameObject);
            mSelections.Clear();

            // 숨김 처리
            if (option == null || option.isVisible == false)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            // Items are built only for Selection options that have a template and non-null values;
            // the loop casts each value to string.
            if (option.valueType == OptionValueType.Selection && selectionTemplate && option.selectionValues != null)
            {
                // 항목 생성
                foreach (string item in option.selectionValues)
                {
                    UIOptionItem selection = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UIOptionItem>(selectionTemplate, null, true);
                    selection.optionName = optionName;
                    selection.optionValue = item;

                    // New items follow the current showSelections state, so a rebuild keeps the
                    // list open or closed as it was.
                    selection.gameObject.SetActive(showSelections);

                    mSelections.Add(selection);
                }
            }
        }
        #endregion

        #region DataFunction Method
        /// <summary>
        /// IOption 값이 변경됨을 Post
        /// </summary>
        [DataFunction]
        public void ClickOption()
        {
            // Boolean options flip their value, Selection options show or hide the item list, and
            // other types do nothing here.
            switch (option.valueType)
            {
                case OptionValueType.Boolean: 
                    ToggleBooleanValue();
                    break;
                case OptionValueType.Selection: 
                    // Selections 표시 
                    ShowSelections(!showSelections);
                    break;
            }
        }

        [DataFunction]
        public void ShowSelections(bool show)
        {
            showSelections = show;

            foreach (var item in mSelections) 
                item.gameObject.SetActive(show);
        }

        [DataFunction]
        public void ToggleBooleanValue()
        {
            if (option == null) return;

            // Setting optionValue lets the option apply itself; UpdateData then publishes the
            // value read back from the option.
            option.optionValue = !(bool)option.optionValue;
            option.UpdateData("optionValue", option.optionValue);
        }

        [DataFunction]
        public void SetBooleanValue(bool value)
        {
            // Setting the current value again is skipped, so no update is published.
            if (option == null || (bool)option.optionValue == value) return;

            option.optionValue = value;
            option.UpdateData("optionValue", option.optionValue);
        }

        [DataFunction]
        public void SetFloatValue(float value)
        {
            if (option == null || (float)option.optionValue == value) return;

            option.optionValue = value;
            option.UpdateData("optionValue", option.optionValue);
        }

        [DataFunction]
        public void SetStringValue(string value)
        {
            if (option == null || (string)option.optionValue == value) return;

            option.optionValue = value;
            option.UpdateData("optionValue", option.optionValue);
        }
        #endregion
    }
}
