/*
 * Base for UI controls that show observed data. OnUpdateData filters out missing values, enables
 * the controls and hands the rest to the subclass's OnUpdateControl. Its EnableControls and
 * ResetData do nothing here, so hiding or clearing happens only where a subclass overrides them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen.UI
{
    // DataDisplayControl 統一不實作ResetData(), EnableControls()
    public abstract class DataDisplayControl : DataAction
    {
        public string dictionaryKey;

        protected abstract void OnUpdateControl(object dataValue, System.Type dataType);

        /// <summary>
        /// Chooses what a null or destroyed value does: true calls EnableControls(false), while
        /// false calls ResetData().
        /// </summary>
        public bool hideIfNull = true;

        public override void EnableControls(bool enable)
        {
        }

        protected override void OnUpdateData(object dataValue, System.Type dataType)
        {
            UnityEngine.Object valueObject = dataValue as UnityEngine.Object;
            // A destroyed Unity object is a non-null reference that compares false, so it is
            // handled the same way as null.
            if ((dataValue is UnityEngine.Object) && !valueObject)
            {
                if (hideIfNull)
                {
                    EnableControls(false);
                }
                else
                {
                    ResetData();
                }
                return;
            }

            if (dataValue == null)
            {
                if (hideIfNull)
                {
                    EnableControls(false);
                }
                else
                {
                    ResetData();
                }
                return;
            }
            EnableControls(true);

            OnUpdateControl(dataValue, dataType);
        }

        public override void ResetData()
        {
        }

        public void RefreshData()
        {
            if (dataObserver)
            {
                dataObserver.RefreshData();
            }
        }

        /// <summary>
        /// With no dictionaryKey, the input passes through and the method returns true. With a key,
        /// the value must be an IDictionary that holds it, e.g. key "hp" on {hp: 10} yields 10;
        /// otherwise the method returns false.
        /// </summary>
        public bool UseDictionaryKey(object dataValue, System.Type dataType, out object dataValueDictionary, out System.Type dataTypeDictionary)
        {
            dataValueDictionary = dataValue;
            dataTypeDictionary = dataType;

            if (!string.IsNullOrEmpty(dictionaryKey))
            {
                if (!(dataValue is System.Collections.IDictionary))
                {
                    return false;
                }

                if (!((System.Collections.IDictionary)dataValue).Contains(dictionaryKey))
                {
                    return false;
                }
                dataValueDictionary = ((System.Collections.IDictionary)dataValue)[dictionaryKey];
                dataTypeDictionary = dataValue.GetType();
            }

            return true;
        }
    }
}
