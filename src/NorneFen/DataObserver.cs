/*
 * Binds one named value of a DataContainer to any number of delegates. Awake registers the
 * component with the container. From then on OnUpdateData runs the value through the configured
 * converters, caches it as the last value and invokes every registered delegate; a delegate added
 * later is called at once with that cached value. When updateTime is zero or more, a coroutine
 * asks the container to update the value at that interval. OnDestroy unregisters through the
 * DataManager.
 */
namespace NorneFen
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using UnityEngine;

    public class DataObserver : MonoBehaviour, IDataObserver
	{
		public bool debug
		{
			// Logging needs both the per-component flag and the global AppManager debug mode.
			get { return this._debug && AppManager.debugMode; }
		}
		
		public bool _debug = false;
		
		[DataContainer]
		public DataContainer dataContainer;
		
		[DataContainerItem]
		public string dataName;
		
		[DataConverter]
		public List<string> dataConverters = new List<string>();

		[SerializeField]
		private float _updateTime = -1f;
		public float updateTime
		{
			get { return this._updateTime; }
			set
			{
				// An unchanged value returns early, so a running refresh loop is not restarted.
				if (this._updateTime == value)
					return;
				
				this._updateTime = value;
				// The loop is stopped by name before restarting so only one runs; setting a
				// negative value just stops it.
				this.StopCoroutine("ProcessUpdateTime");
				if (this.updateTime >= 0)
					this.StartCoroutine("ProcessUpdateTime");
			}
		}
		
		// last data ref
		private object mLastData = null;
		
		// update data event
		private EventDelegates2<object, System.Type> onUpdateData = new EventDelegates2<object, System.Type>();
		
		//--------------------------------------------------------------
		// overrides
		
		protected virtual void Awake()
		{
			// Registering in Awake means the container can call OnUpdateData before Start runs.
			this.RegisterObserver();
		}
		
		protected void RegisterObserver()
		{
			// With no container or name, the component disables itself and does not register.
			if (this.dataContainer == null || string.IsNullOrEmpty(this.dataName))
			{
				LogMon.LogError("DataObserver.Start () error : DataContainer or DataName is not valid !!!", this);
				this.enabled = false;
				return;
			}
			
			// Registration failures are logged, not rethrown, so Awake still completes.
			try
			{
				if (this.debug)
					LogMon.Log("DataObserver.Start() : IDataContainer.RegisterObserver (" + this.dataName + ")", this);
				
				this.dataContainer.RegisterObserver(this.dataName, this);
			}
			catch (Exception exception)
			{
				LogMon.LogError(exception.ToString(), this);
				LogMon.LogError("DataObserver.Start() error : can't register observer '" + this.transform.GetHierarchyPath() + "' !!!", this);
			}
		}

		protected virtual void OnDestroy()
		{
			// unregister observer
			if (ManagerBase<DataManager>.instance)
				ManagerBase<DataManager>.instance.UnregisterObserver(this);
		}
		
		protected virtual void OnEnable()
		{
			// The default updateTime of -1 means no periodic refresh is started.
			if (this.updateTime >= 0)
				this.StartCoroutine("ProcessUpdateTime");
		}
		
		//--------------------------------------------------------------
		// IDataObserver
		
		public void RegisterDataDelegate(System.Action<object, System.Type> dele)
		{
			this.onUpdateData.Add(dele);
			// Before any update the delegate gets a null value and a null type, so subscribers
			// must accept nulls.
			dele(this.mLastData, (this.mLastData == null) ? null : this.mLastData.GetType());
		}
		
		public void UnregisterDataDelegate(System.Action<object, System.Type> dele)
		{
			this.onUpdateData.Remove(dele);
		}

		public void RefreshData()
		{
			// Resends the cached value without asking the container for a new one.
			this.onUpdateData.Invoke(this.mLastData, (this.mLastData == null) ? null : this.mLastData.GetType());
		}

		// ProcessUpdateTime
		protected IEnumerator ProcessUpdateTime()
		{
			while (true)
			{
				// updateTime is checked on every pass, so setting it negative ends the loop after
				// the current wait.
				if (this.updateTime < 0)
					yield break;
				
				// WaitForSeconds uses scaled time, so a time scale of zero pauses the refresh.
				yield return new WaitForSeconds(this.updateTime);
				
				if (this.dataContainer)
					this.dataContainer.UpdateData(this.dataName);
			}
		}
		
		// OnUpdateData
		public void OnUpdateData(IDataContainer container, string dataName, object dataValue, System.Type dataType)
		{
			// Any exception from conversion or from a delegate is logged here instead of
			// propagating to the container.
			try
			{
				// A mismatched container is only logged; the value is still processed.
				if (container != this.dataContainer)
				{
					UnityEngine.Component component = container as UnityEngine.Component;
					LogMon.LogError(string.Format("DataObserver.OnUpdateData() error : dataContainer({0}) differs from container({1}) !!!",
						(this.dataContainer) ? this.dataContainer.transform.GetHierarchyPath() : "null",
						(component) ? component.transform.GetHierarchyPath() : ((container == null) ? "null" : container.ToString()) ), null);
				}

				// In edit mode updates are ignored, leaving the cached value and delegates
				// untouched.
				if (!Application.isPlaying)
					return;
				
				if (this.debug)
					LogMon.Log(string.Format("DataObserver.OnUpdateData() : DataContainer({0}), DataName({1}), DataValue({2})",
						(this.dataContainer) ? this.dataContainer.transform.GetHierarchyPath() : "null", dataName,
						((dataValue == null) ? "null" : dataValue.ToString()) ), this);

				// apply data converters
				dataValue = dataValue.Convert(this.dataConverters);
				
				// save last data
				this.mLastData = dataValue;
				
				// finally, we call data update event
				this.onUpdateData.Invoke(dataValue, (dataValue == null) ? null : dataValue.GetType());
			}
			catch (Exception exception)
			{
				LogMon.LogException(exception, this);
				LogMon.LogError("DataObserver.OnUpdateData() error : exception thrown '" + this.transform.GetHierarchyPath() + "' !!!", this);
			}
		}
		
		//--------------------------------------------------------------

		public void SetDataValue(object value)
		{
			// Does nothing unless both container and name are set; the write goes through the
			// container's DataClass.
			if (this.dataContainer && !string.IsNullOrEmpty(this.dataName))
				this.dataContainer.DataClass().SetDataValue(this.dataContainer, this.dataName, value);
		}
	}
}
