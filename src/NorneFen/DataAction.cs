/*
 * Base for components that react to a DataObserver. Awake registers a private handler and
 * OnDestroy removes it, and each update is run through the listed converters before subclasses see
 * it in OnUpdateData.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen
{
    public abstract class DataAction : MonoBehaviour
    {
        public DataObserver dataObserver;

        public abstract void ResetData();

        public abstract void EnableControls(bool enable);

        protected abstract void OnUpdateData(object dataValue, Type dataType);

        [DataConverter]
        public List<string> dataConverters = new List<string>();

        /// <summary>
        /// Subclasses that override Awake or OnDestroy must call base, or the handler is never
        /// registered or never removed.
        /// </summary>
        protected virtual void Awake()
        {
            if (dataObserver)
            {
                dataObserver.RegisterDataDelegate(_OnUpdateData);
            }
        }

        protected virtual void OnDestroy()
        {
            if (dataObserver)
            {
                dataObserver.UnregisterDataDelegate(_OnUpdateData);
            }
        }

        private void _OnUpdateData(object dataValue, Type dataType)
        {
            dataValue = DataConverterExtension.Convert(dataValue, dataConverters);
            // The incoming type is dropped; the type passed on is the converted value's runtime
            // type, or null for a null value.
            OnUpdateData(dataValue, dataValue == null ? null : dataValue.GetType());
        }
    }
}
