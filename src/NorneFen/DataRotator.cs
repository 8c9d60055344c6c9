/*
 * Spins its transform about the local Z axis at a speed taken from an observed numeric value. In
 * play mode Start registers with the container. OnUpdateData converts the value to float and maps
 * dataRange linearly onto speedRange, and Update applies that speed in degrees per second.
 */
namespace NorneFen
{
	using System;

	using UnityEngine;

	public class DataRotator : MonoBehaviour, IDataObserver
	{
		public bool debug
		{
			get { return this._debug && AppManager.debugMode; }
		}
		
		public bool _debug = false;
		
		[DataContainer]
		public DataContainer dataContainer;
		
		[DataContainerItem]
		public string dataName;
		
		public Vector2 dataRange = new Vector2(-1, 1);
		public Vector2 speedRange = new Vector2(-360, 360);
		
		private float mSpeed;
        private Transform mTransform;
		
		//--------------------------------------------------------------
		// overrides
		
		protected virtual void Awake()
		{
			this.mTransform = this.transform;
		}
		
		protected virtual void Start()
		{
			if (!Application.isPlaying)
				return;
			
            if (this.dataContainer != null)
                this.dataContainer.RegisterObserver(this.dataName, this);
		}
		
		protected virtual void OnDestroy()
		{
			// unregister observer
			if (ManagerBase<DataManager>.instance)
				ManagerBase<DataManager>.instance.UnregisterObserver(this);
		}
		
		protected virtual void Update()
		{
            // Multiplying the local rotation accumulates the turn each frame; speed times
            // deltaTime keeps it per second.
            this.mTransform.localRotation *= Quaternion.Euler(0, 0, this.mSpeed * Time.deltaTime);
		}
		
        public void OnUpdateData(IDataContainer container, string dataName, object dataValue, System.Type dataType)
        {
            if (!Application.isPlaying)
                return;

			// A null value stops the rotation.
			if (dataValue == null)
			{
				this.mSpeed = 0;
			}
			else
			{
				try
				{
					this.mSpeed = (float)System.Convert.ChangeType(dataValue, typeof(float));
					// With the defaults, value 0.5 gives t = (0.5 + 1) / 2 = 0.75 and speed -360 +
					// 720 × 0.75 = 180 degrees per second; Mathf.Lerp clamps t, so values outside
					// dataRange give the end speeds.
					this.mSpeed = Mathf.Lerp(this.speedRange.x, this.speedRange.y, (this.mSpeed - this.dataRange.x) / (this.dataRange.y - this.dataRange.x));
				}
				catch(Exception)
				{
					// A value that cannot convert to float also stops the rotation.
					this.mSpeed = 0;
				}
			}
        }
	}
}
