/*
 * Toggler that watches one named item of a DataContainer and shows or hides itself by comparing
 * that item's value with targetValue using the chosen comparer. It registers as an observer on
 * initialize and unregisters through DataManager on destroy, both only in play mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using NorneFen.Network;


namespace NorneFen
{
	public class DataToggler : Toggler, IDataObserver
	{
		[DataContainer]
		public DataContainer dataContainer;
		[DataContainerItem]
		public string dataName;

		public enum Comparer
		{
			Equal,		// ==
			NotEqual,	// !=
			Less,		// <
			LessOrEqual,// <=
			More,		// >
			MoreOrEqual,// >=

			Max,
		}

		public Comparer comparer;
		public string targetValue;

		#region Initialize

		/// <summary>
		/// True only when both the local _debug flag and the app-wide debug mode are on.
		/// </summary>
		public bool debug
		{
			get { return _debug && AppManager.debugMode; }
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			if (!Application.isPlaying)
				return;

			if (debug)
				LogMon.Log("DataToggler.OnInitialize (" + name + ") : '" + dataName + "'");

			if (dataContainer != null)
				dataContainer.RegisterObserver(dataName, this);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (!Application.isPlaying)
				return;

			if (ManagerBase<DataManager>.instance)
				ManagerBase<DataManager>.instance.UnregisterObserver(this);
		}

		#endregion

		#region event

		/// <summary>
		/// Decision order: a null value toggles to defaultShow, and non-string reference types
		/// always show. Enums are compared by their name as strings. Other values are compared with
		/// CompareTo after targetValue is converted by Convert.ChangeType. Example: int value 3,
		/// targetValue "5", Less gives rs &lt; 0 and shows. Max matches no case, so the result is
		/// false. A conversion exception is logged and leaves the toggle unchanged.
		/// </summary>
		public void OnUpdateData(IDataContainer container, string dataName, object dataValue, System.Type dataType)
		{
			// Unity's overloaded equality reports a destroyed component as null, so late
			// notifications are ignored.
			if (this == null)
				return;

			try
			{
				if (!Application.isPlaying)
					return;

				if (debug)
					LogMon.Log("DataToggler.OnUpdateData (" + name + ") : '" + dataName + "' - '" + (dataValue != null ? dataValue.ToString() : "null") + "'");

				if (dataValue == null)
				{
					Toggle(defaultShow);
					return;
				}

				if (!dataType.IsValueType && dataType != typeof(string))
				{
					Toggle(true);
					return;
				}

				if (dataType.IsSubclassOf(typeof(Enum)))
				{
					dataValue = dataValue.ToString();
					dataType = dataValue.GetType();
				}

				IComparable dataValueComparable = dataValue as IComparable;
				IComparable targetValueComparable = Convert.ChangeType(targetValue, dataType) as IComparable;

				int rs = dataValueComparable.CompareTo(targetValueComparable);

				bool result = false;
				switch (comparer)
				{
				case Comparer.Equal:
					result = rs == 0;
					break;
				case Comparer.NotEqual:
					result = rs != 0;
					break;
				case Comparer.Less:
					result = rs < 0;
					break;
				case Comparer.LessOrEqual:
					result = rs <= 0;
					break;
				case Comparer.More:
					result = rs > 0;
					break;
				case Comparer.MoreOrEqual:
					result = rs >= 0;
					break;
				}

				Toggle(result);
			}
			catch (Exception e)
			{
				LogMon.LogError(e.ToString());
				LogMon.LogError("DataTogger.OnUpdateData() error : '" + UnityUtil.GetHierarchyPath(transform) + "' has exception !!!");
			}
		}

		#endregion
	}

} // namespace
