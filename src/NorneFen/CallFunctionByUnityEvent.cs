/*
 * Listens for changes to one named item of a data container and fires a serialized UnityEvent when
 * the new value matches targetValue, or on every non-null change when targetValue is empty. Awake
 * registers the component with its container and OnDestroy unregisters it from the DataManager,
 * both only while the application is playing. OnUpdateData is the callback that runs between those
 * two points.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NorneFen
{
    [AddComponentMenu("NorneFen/NorneFen.UI.CallDataFunction")]
    public class CallFunctionByUnityEvent : MonoBehaviour, IDataObserver
    {
        [Serializable]
        public class CallEvent : UnityEvent
        {}

        [SerializeField]
        public bool _debug;
        public bool debug
        {
            get { return _debug; }
        }

        [DataContainer]
        public DataContainer dataContainer;

        [DataContainerItem]
        public string dataName;

        public string targetValue;
        
        [SerializeField]
        protected CallEvent dataCallEvent;
        public CallEvent callEvent
        {
            get { return dataCallEvent; }
        }

        protected virtual void Awake()
        {
            if (! Application.isPlaying)
            {
                return;
            }

            if (dataContainer != null)
            {
                dataContainer.RegisterObserver(dataName, this);
            }
        }

        protected virtual void OnDestroy()
        {
            if (! Application.isPlaying)
            {
                return;
            }

            if (DataManager.instance)
            {
                DataManager.instance.UnregisterObserver(this);
            }
        }

        public void OnUpdateData(IDataContainer container, string dataName, object dataValue, Type dataType)
        {
            // Unity's overloaded equality reports a destroyed component as null, so a notification
            // that arrives after destruction is ignored.
            if (this == null)
            {
                return;
            }

            try {
                if (! Application.isPlaying)
                {
                    return;
                }

                if (debug)
                {
                    LogMon.Log("CallFunctionByUnityEvent.OnUpdateData (" + name + ") : '" + dataName + "' - '" + (dataValue != null ? dataValue.ToString() : "null") + "'");
                }

                if (dataValue == null)
                {
                    return ;
                }
                
                // Enum values are compared by member name, so a value Red becomes the string "Red"
                // and matches a targetValue of "Red".
                if (dataType.IsSubclassOf(typeof(Enum)))
                {
                    dataValue = dataValue.ToString();
                    dataType = dataValue.GetType();
                }

                if (string.IsNullOrEmpty(targetValue))
                {
                    callEvent.Invoke();
                    return ;
                }

                IComparable dataComparable = dataValue as IComparable;
                // The target text is parsed into the item's type before comparing. For an int item
                // with targetValue "3", a new value 3 compares equal and fires the event, while
                // text that will not parse throws and ends in the catch.
                IComparable targetComparable = Convert.ChangeType(targetValue, dataType) as IComparable;
                int res = dataComparable.CompareTo(targetComparable);
                if (res == 0)
                {
                    callEvent.Invoke();
                }
            }
            catch (Exception e)
            {
                // A failure is logged with the object's hierarchy path and does not propagate to
                // the code that sent the notification.
                LogMon.LogError(e.ToString());
                LogMon.LogError("CallFunctionByUnityEvent.OnUpdateData() error : '" + this.transform.GetHierarchyPath() + "' has exception !!!");
            }
        }
    }
}
