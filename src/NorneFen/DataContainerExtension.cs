/*
 * Extension methods that route an IDataContainer's data reads, change notifications and observer
 * registration to the DataManager singleton, and draw an immediate-mode admin view of its data.
 * Most calls first check ManagerBase<DataManager>.instance, so they do nothing when the manager is
 * absent. The CheckUpdateData overloads chain into each other: equality filtering, then assigning
 * the new value, then UpdateData notifying the manager under the data name. DrawAdmin,
 * DrawAdminLabel and DrawAdminList recurse into nested containers and lists, using the shared
 * opened set to remember which ones are expanded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using NorneFen;

namespace NorneFen
{
    public static class DataContainerExtension
    {
        public static DataManager.DataClass DataClass(this IDataContainer dataContainer)
        {
            // Unity's object bool conversion treats a missing or destroyed manager as false,
            // giving null here.
            return ManagerBase<DataManager>.instance ? ManagerBase<DataManager>.instance.GetDataClass(dataContainer) : null;
        }

        // get

        // property, field
        public static object GetValue(this IDataContainer dataContainer, string dataName)
        {
            if (dataContainer == null)
                return null;

            return ManagerBase<DataManager>.instance.GetDataValue(dataContainer, dataName);
        }

        public static T GetValue<T>(this IDataContainer dataContainer, string dataName)
        {
            if (dataContainer == null)
                return default(T);

            // This relies on the manager existing and is not guarded like DataClass.
            var value = ManagerBase<DataManager>.instance.GetDataValue(dataContainer, dataName);
            
            if (value == null)
                return default(T);

            // This is a direct cast, so a boxed value must match T exactly; a boxed int read as
            // long throws InvalidCastException.
            return (T)value;
        }

        /// @return 업데이트했느냐
        public static bool CheckUpdateData<T>(this IDataContainer dataContainer, string dataName, ref T oldValue, T newValue)
        {
            // Filters out no-op writes: null to null and 3 to 3 both return false. Null to
            // non-null always counts as a change.
            if (oldValue == null)
            {
                if (newValue == null)
                    return false; // 의미없는계산
            }
            else
            {
                if (oldValue.Equals(newValue))
                    return false;
            }

            // With isSame false, the target overload always assigns and returns true.
            return dataContainer.CheckUpdateData(dataName, false, ref oldValue, newValue);
        }

        /// <summary>
        /// Called from a property's setter, the data name is the property's own name.
        /// </summary>
        public static bool CheckUpdateData<T>(this IDataContainer dataContainer, ref T oldValue, T newValue, [System.Runtime.CompilerServices.CallerMemberName] string dataName = "")
        {
            // Resolves to the (dataName, ref oldValue, newValue) overload, so the equality
            // filtering applies.
            return dataContainer.CheckUpdateData(dataName, ref oldValue, newValue);
        }

        public static bool CheckUpdateData<T>(this IDataContainer dataContainer, string dataName, bool isSame, ref T oldValue, T newValue)
        {
            if (isSame)
                return false;

            // Assigning through ref writes the caller's backing field before observers are
            // notified.
            oldValue = newValue;

            // An empty name still stores the value and returns true, but no notification is sent.
            if (!string.IsNullOrEmpty(dataName))
                dataContainer.UpdateData(dataName, newValue);

            return true;
        }

        // update
        public static void UpdateData(this IDataContainer dataContainer)
        {            
            if (dataContainer == null)
                return;

            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UpdateData(dataContainer, false);
        }

        // property, field
        public static void UpdateData(this IDataContainer dataContainer, string dataName)
        {
            if (dataContainer == null)
                return;

            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UpdateData(dataContainer.DataClass(), dataContainer, dataName, false);
        }

        // property, field
        public static void UpdateData(this IDataContainer dataContainer, string dataName, object dataValue)
        {
            if (dataContainer == null)
                return;

            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UpdateData(dataContainer.DataClass(), dataContainer, dataName, dataValue, false);
        }

        public static void UpdateData(this IDataContainer dataContainer, string dataName, double fromValue, double toValue, float delay, float duration)
        {
            if (dataContainer == null)
                return;

            if (ManagerBase<DataManager>.instance)
                ManagerBase<DataManager>.instance.UpdateData(dataContainer.DataClass(), dataContainer, dataName, fromValue, toValue, delay, duration);
        }

        // observer
        public static void RegisterObserver(this IDataContainer dataContainer, string dataName, IDataObserver dataObserver)
        {
			// Registration failures are logged rather than rethrown, so a bad dataName does not
			// break the caller.
			try
			{
				if(ManagerBase<DataManager>.instance)
					ManagerBase<DataManager>.instance.RegisterObserver(dataContainer, dataName, dataObserver);
			}
			catch(Exception e)
			{       
                MonoBehaviour mono = dataContainer as MonoBehaviour;
                MonoBehaviour oMono = dataObserver as MonoBehaviour;

				// The observer, if it is a MonoBehaviour, is passed as the log context object.
				LogMon.LogError(e.ToString(), oMono);

				// The detailed message with hierarchy paths is written only when the container is
				// a live MonoBehaviour.
				if(mono)
					LogMon.LogError("IDataContainer.RegisterObserver() error : exception DataName (" + dataName + ") Container (" + dataContainer.DataClass().dataType + " / " + UnityUtil.GetHierarchyPath(mono.transform) + ") Observer (" + (oMono ? UnityUtil.GetHierarchyPath(oMono.transform) : string.Empty) + ") !!!", oMono);
			}
        }

        public static void UnregisterObserver(this IDataContainer dataContainer, string dataName, IDataObserver dataObserver)
        {
            if (ManagerBase<DataManager>.instance)
				ManagerBase<DataManager>.instance.UnregisterObserver(dataContainer, dataName, dataObserver);
        }

        // admin
        public static bool DrawAdminLabel(this object value, string label, HashSet<object> opened)
        {            
            // The opened set persists between GUI passes, so expansion state survives redraws.
            // Membership uses the value's Equals/GetHashCode.
            bool uiOpen = opened.Contains(value);
            
            UnityGUI.BeginHorizontal();
            UnityGUI.Label(label, string.Empty);
            

            // The else-if draws exactly one button per pass: Close when open, Open when closed.
            if (uiOpen && UnityGUI.Button("Close"))
            {
                opened.Remove(value);
                uiOpen = false;
            }
            else if (!uiOpen && UnityGUI.Button("Open"))
            {
                opened.Add(value);
                uiOpen = true;
            }
            UnityGUI.EndHorizontal();

            // Returns the state after this pass's click, so the caller can draw the contents in
            // the same frame.
            return uiOpen;
        }

        public static bool DrawAdmin(this IDataContainer dataContainer, HashSet<object> opened, bool editable = true, bool observable = true, bool json = true, bool networkData = true)
        {
            bool changed = false;

            UnityGUI.indentLevel++;

            foreach (var item in dataContainer.DataClass().pureDataItemList)
            {
                // An item is shown if any enabled flag matches its own. For example, with json and
                // networkData off, only observable items appear.
                if (!(
                        (observable && item.observable)
                    || (json && item.isJson)
                    || (networkData && item.isNetworkData)
                    ))
                    continue;

                var value = item.GetValue(dataContainer);
                // Nested containers come back as the same reference and report their own edits
                // through changed.
                var newValue = value.DrawAdmin(item.dataName, opened, ref changed, editable, observable, json, networkData);

                if (!editable)
                    continue;

                var nullValue = value == null;
                var nullNewValue = newValue == null;

                // Writes back only on a real change: non-null values that differ by Equals, or a
                // switch between null and non-null.
                if (
                        (!nullValue && !nullNewValue && !value.Equals(newValue))
                    || (nullValue != nullNewValue)
                    )
                {
                    changed = true;
                    item.SetValue(dataContainer, newValue);
                }
            }

            UnityGUI.indentLevel--;

            return changed;
        }

        public static object DrawAdmin(this object value, string label, HashSet<object> opened, ref bool changed, bool editable = true, bool observable = true, bool json = true, bool networkData = true)
        {
            // Null values are shown as a label and cannot be edited.
            if (value == null)
            {
                UnityGUI.Label(label, "null");
                return null;
            }

            var dataClass = value as IDataContainer;
            if (dataClass != null)
            {   
                // Contents are drawn only while the container is expanded. Its changes propagate
                // through the ref flag, not the return value.
                if (dataClass.DrawAdminLabel(label, opened) && dataClass.DrawAdmin(opened, editable, observable, json, networkData))
                    changed = true;

                return value;
            }

            if (value is Enum)
            {
                // Each widget is still drawn when not editable, but its result is discarded and
                // the original value is returned.
                var newValue = UnityGUI.EnumPopup(label, (Enum)value);

                if (editable)
                    return newValue;

                return value;
            }

            if (value is bool)
            {
                var newValue = UnityGUI.Toggle(label, (bool)value);

                if (editable)
                    return newValue;

                return value;
            }

            if (value is Vector2)
            {
                var newValue = UnityGUI.Vector2Field(label, (Vector2)value);

                if (editable)
                    return newValue;

                return value;
            }

            if (value is Vector3)
            {
                var newValue = UnityGUI.Vector3Field(label, (Vector3)value);

                if (editable)
                    return newValue;

                return value;
            }

            if (value is Vector4)
            {
                var newValue = UnityGUI.Vector4Field(label, (Vector4)value);

                if (editable)
                    return newValue;

                return value;
            }

            var list = value as IList;
            if (list != null)
            {
                // Lists are handled like containers, expanding through the same opened set.
                if (list.DrawAdminLabel(label, opened) && list.DrawAdminList(label, opened, editable, observable, json, networkData))
                    changed = true;

                return value;
            }

            if(!editable)
            {
                UnityGUI.Label(label, value.ToString());
                return value;
            }

            try
            {                
                // The fallback parses the edited text back into the value's runtime type. If an
                // int 5 is edited to "5a", ChangeType throws, the exception is swallowed, and 5 is
                // returned.
                return System.Convert.ChangeType(UnityGUI.TextField(label, value.ToString()), value.GetType());
            }
            catch (System.Exception)
            {
            }
            
            return value;
        }

        public static bool DrawAdminList(this IList list, string label, HashSet<object> opened, bool editable = true, bool observable = true, bool json = true, bool networkData = true)
        {
            UnityGUI.indentLevel++;

            int i = 0;

            var changed = false;

            foreach (var element in list)
            {
                // Labels are numbered from zero ("Element 0", "Element 1"). Only nested containers
                // and lists set changed.
                element.DrawAdmin("Element " + i++, opened, ref changed, editable, observable, json, networkData);
            }

            UnityGUI.indentLevel--;

            return changed;
        }
    }
}
