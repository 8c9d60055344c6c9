/*
 * Resolves a parameterless method and the object to run it on, either from a data container itself
 * or from one of its named data items, and calls it through reflection. Start resolves once, and
 * InvokeDataFunction resolves again whenever the method or the target is still missing, so a data
 * value that appears after startup can still be called.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace NorneFen
{
    [AddComponentMenu("NorneFen/NorneFen.UI.CallDataFunction")]
    public class CallDataFunction : MonoBehaviour {
        [DataContainer]
        public DataContainer dataContainer;

        [DataContainerItem]
        public string dataName;

        [DataFunctionName]
        public string dataFunction;

        private MethodInfo mMethod;
        private object mMethodObject;

        /// <summary>
        /// Both outputs are cleared first, so an early return leaves the method null and
        /// InvokeDataFunction then does nothing.
        /// </summary>
        public static void SetupFunction(IDataContainer dataContainer, string dataName, string functionName, out MethodInfo method, out object methodObject)
        {
            method = null;
            methodObject = null;

            if (dataContainer == null)
            {
                return;
            }

            IDataContainer cont = dataContainer;
            Type dataType = dataContainer.DataClass().dataType;
            
            if (! string.IsNullOrEmpty(dataName))
            {
                DataManager.DataItem dataItem;
                // The named item's value becomes the call target, and the item's own type, not the
                // container's, is searched for the method.
                methodObject = DataManager.instance.GetDataValue(ref cont, dataName, out dataItem);
                if (dataItem == null)
                {
                    return;
                }

                dataType = dataItem.dataType;
            }
            else
            {
                methodObject = dataContainer;
            }

            // A lookup by name alone finds public methods only and throws if the name is
            // overloaded.
            method = dataType.GetMethod(functionName);
        }

        protected virtual void Start()
        {
            SetupFunction(dataContainer, dataName, dataFunction, out mMethod, out mMethodObject);
        }

        public void Setup()
        {
        }

        public void InvokeDataFunction()
        {
            if (mMethod == null || mMethodObject == null)
            {
                SetupFunction(dataContainer, dataName, dataFunction, out mMethod, out mMethodObject);
            }

            if (mMethod != null && mMethodObject != null)
            {
                // No arguments are passed, so the method must take none.
                mMethod.Invoke(mMethodObject, null);
            }
        }
    }
}
