/*
 * Publishes, as an observable data item, the change between consecutive numbers shown by the
 * DataDisplayer on the same object. Awake subscribes to that displayer's onChangeNumericValue;
 * each change stores the new value minus the previous one in deltaValue and plays a clone of
 * tweenerPrefab when one is set.
 */
using NorneFen;
using UnityEngine;

namespace NorneFen.UI
{
	[RequireComponent(typeof(DataDisplayer))]
	public class DataDisplayerFX : DataContainer
	{
        private DataDisplayer mDataDisplayer = null;
        /// <summary>
        /// Looked up on first use, so Awake can subscribe without a separate setup step.
        /// </summary>
        public DataDisplayer dataDisplayer
        {
            get
            {
                if (!mDataDisplayer)
                    mDataDisplayer = GetComponent<DataDisplayer>();

                return mDataDisplayer;
            }

        }

        private double mDeltaValue = 0;
        [DataObservable]
        public double deltaValue
        {
            get
            {
                return mDeltaValue;
            }
            set
            {
                this.CheckUpdateData<double>("deltaValue", ref mDeltaValue, value);
            }
        }

        public Tweener tweenerPrefab = null;

        protected virtual void Awake()
        {
            dataDisplayer.onChangeNumericValue.Add(OnChangeValue);
        }

        protected virtual void OnChangeValue(DataDisplayer dataDisplayer, double prevValue, double newValue)
        {           
            // A change from 40 to 55 stores 15; a drop gives a negative delta.
            deltaValue = newValue - prevValue;

            // call effects
            if (tweenerPrefab)
            {
                Tweener tweener = tweenerPrefab.PlayClone();
            }
        }
	}
}
