/*
 * A sheet row (DataSheetItem) holds one value per header. Each value is a string, a GameObject or
 * a Component, tagged by valueType. Only valueList is serialized; the header lookup dictionary is
 * rebuilt lazily from it whenever the two counts differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using UnityEngine;
using Component = UnityEngine.Component;



namespace NorneFen
{
	[Serializable]
	public class DataSheetValue
	{
		public enum Type
		{
			String,
			GameObject,
			Component,
		}

		public string header;
		public Type valueType;
		public string stringValue;
		public GameObject gameObject;
		public Component component;

		public DataSheetValue(string header, string value)
		{
			valueType = Type.String;
			this.header = header;
			stringValue = value;
		}

		public DataSheetValue(string header, GameObject value)
		{
			valueType = Type.GameObject;
			this.header = header;
			gameObject = value;
		}

		public DataSheetValue(string header, Component value)
		{
			valueType = Type.Component;
			this.header = header;
			component = value;
		}
	}

	[Serializable]
	public class DataSheetItem
	{
		[HideInInspector]
		public List<DataSheetValue> valueList = new List<DataSheetValue>();

		private Dictionary<string, DataSheetValue> mValueDict = new Dictionary<string, DataSheetValue>();

		public void SetValue(string header, string value)
		{
			SetValue(new DataSheetValue(header, value));
		}

		public void SetValue(string header, GameObject value)
		{
			SetValue(new DataSheetValue(header, value));
		}

		public void SetValue(string header, Component value)
		{
			SetValue(new DataSheetValue(header, value));
		}

		public DataSheetValue GetValue(string header)
		{
			CheckDict();

			DataSheetValue value;
			if (!mValueDict.TryGetValue(header, out value))
				return null;

			return value;
		}

		/// <summary>
		/// Rebuilds only on a count mismatch, e.g. after deserialization fills valueList while the
		/// dictionary is empty. valueList must hold distinct headers because Dictionary.Add throws
		/// on a repeat.
		/// </summary>
		private void CheckDict()
		{
			if (valueList.Count == mValueDict.Count)
				return;

			mValueDict.Clear();
			foreach (var item in valueList)
			{
				mValueDict.Add(item.header, item);
			}
		}

		/// <summary>
		/// An existing header is overwritten field by field, so the object already in valueList
		/// keeps its identity. A new header is added to both the list and the dictionary, which
		/// keeps their counts equal.
		/// </summary>
		public void SetValue(DataSheetValue value)
		{
			CheckDict();

			DataSheetValue item;
			if (mValueDict.TryGetValue(value.header, out item))
			{
				item.valueType = value.valueType;
				item.stringValue = value.stringValue;
				item.gameObject = value.gameObject;
				item.component = value.component;
			}
			else
			{
				mValueDict.Add(value.header, value);
				valueList.Add(value);
			}
		}
	}
}
