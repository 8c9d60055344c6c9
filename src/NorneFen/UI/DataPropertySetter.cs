/*
 * Copies one observed value into a property of another container. Awake finds the target
 * property's items among propertyContainer's observable items. Start checks the source and
 * registers as an observer of dataName on dataContainer. Each update writes the value through
 * those items into propertyContainer. InstantiateFromCache registers again, and OnReturnToCache
 * and OnDestroy unregister through the DataManager.
 */
namespace NorneFen.UI
{
    using System;

    using UnityEngine;

    [AddComponentMenu("NorneFen/NorneFen.DataPropertySetter")]
    public class DataPropertySetter : MonoBehaviour, IDataObserver
    {
        public bool debug
        {
            get { return this._debug && AppManager.debugMode; }
        }

        public bool _debug = false;

        [DataContainer]
        [Description("DataContainer.DataName -> PropertyContainer.PropertyName")]
        public DataContainer propertyContainer;

        [DataContainerItem]
        public string propertyName;

        [DataContainer]
        public DataContainer dataContainer;

        [DataContainerItem]
        public string dataName;

        [EditorButton("RefreshData")]
        public bool refreshData;

        private DataManager.DataItems mPropertyDataItems;
        
        //--------------------------------------------------------------
        // overrides

        public void RefreshData()
        {
            // Asks the source container to update dataName; does nothing without both a container
            // and a name.
            if (this.dataContainer && !string.IsNullOrEmpty(this.dataName))
                this.dataContainer.UpdateData(this.dataName);
        }

        protected virtual void Awake()
        {
            // Without a property container the items stay null, and every update is ignored.
            if (!this.propertyContainer)
                return;
            
            // TryGetValue leaves the items null on a miss, so later updates are skipped after this
            // error.
            if (!DataContainerExtension.DataClass(this.propertyContainer).observableItems.TryGetValue(this.propertyName, out this.mPropertyDataItems))
            {
                LogMon.LogError("DataPropertySetter.Awake () error : propertyContainer doesn't have DataItem (" + this.propertyName + ") !!!", null);
                return;
            }
        }
        
        protected virtual void Start()
        {
            // An invalid source disables the component before it registers.
            if (this.dataContainer == null || string.IsNullOrEmpty(this.dataName))
            {
                LogMon.LogError("DataPropertySetter.Start () error : DataContainer or DataName is not valid !!!", this);
                this.enabled = false;
                return;
            }
            
            this.RegisterObserver();
        }
        
        protected virtual void OnDestroy()
        {
            this.UnregisterObserver();
        }

        /// <summary>
        /// Registers again when the object is taken from the cache, the counterpart to
        /// OnReturnToCache.
        /// </summary>
        protected virtual void InstantiateFromCache()
        {
            this.RegisterObserver();
        }
        
        protected virtual void OnReturnToCache()
        {
            this.UnregisterObserver();
        }
        
        protected void RegisterObserver()
        {
            // Fails silently, unlike Start, because Start has already reported an invalid source.
            if (this.dataContainer == null || string.IsNullOrEmpty(this.dataName))
                return;
            
            try
            {
                if (this.debug)
                    LogMon.Log("DataPropertySetter.Start() : IDataContainer.RegisterObserver (" + this.dataName + ")", this);
                
                this.dataContainer.RegisterObserver(this.dataName, this);
            }
            catch (Exception exception)
            {
                LogMon.LogError(exception.ToString(), this);
                LogMon.LogError("DataPropertySetter.Start() error : can't register observer '" + this.transform.GetHierarchyPath() + "' !!!", this);
            }
        }
        
        protected void UnregisterObserver()
        {
            // Unregistering goes through DataManager rather than the container, and is skipped
            // when no manager instance exists.
            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UnregisterObserver(this);
        }
        
        //--------------------------------------------------------------
        // IDataObserver
        
        // OnUpdateData
        public void OnUpdateData(IDataContainer container, string dataName, object dataValue, System.Type dataType)
        {
            try
            {
                // In edit mode updates are ignored, so the target property is not changed.
                if (!Application.isPlaying)
                    return;

                if (this.debug)
                    LogMon.Log("DataPropertySetter.OnUpdateData : '" + dataName + "' - '" + ((dataValue == null) ? "null" : dataValue.ToString()) + "'", this);
                
                // The value is written unconverted; a type mismatch throws and is logged below.
                if (this.mPropertyDataItems != null)
                    this.mPropertyDataItems.SetValue(this.propertyContainer, dataValue);
            }
            catch (Exception exception)
            {
                LogMon.LogError(exception.ToString(), this);
                LogMon.LogError("DataPropertySetter.OnUpdateData() error : exception thrown '" + this.transform.GetHierarchyPath() + "' !!!", this);
            }
        }
    }
}
