/*
 * Serializable settings for a data sheet: named header sets, the index of the selected set, a
 * minimum column width and a filter. Each header set holds an Excel file, sheet name, header list,
 * filter and a data type. The type is serialized only as its name string and resolved to a Type on
 * first use.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


namespace NorneFen
{
	[Serializable]
	public class DataSheetFilterItem
	{
		public string header;
		public string filter;
	}

	[Serializable]
	public class DataSheetHeaderSet
	{
		public string name;
		public UnityEngine.Object excelFile;
		public string sheetName;

		public List<string> headers = new List<string>();

		public DataSheetFilter filter = new DataSheetFilter();

		[SerializeField]
		private string mDataTypeName;
		private Type mDataType;

		public DataSheetHeaderSet(string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Setting the name drops the cached Type, so the next dataType read resolves it again from
		/// the new name.
		/// </summary>
		public string dataTypeName
		{
			set
			{
				mDataType = null;
				mDataTypeName = value;
			}
			get
			{
				return mDataTypeName;
			}
		}

		public Type dataType
		{
			get
			{
				// Type.GetType finds a type from its full name only in the calling assembly or
				// mscorlib, unless the name is assembly-qualified; the assembly scan below covers
				// the other cases.
				if (mDataType == null && !string.IsNullOrEmpty(dataTypeName))
					mDataType = Type.GetType(dataTypeName, false);
				// A type of another assembly is found by its full name among the loaded ones.
				if (mDataType == null && !string.IsNullOrEmpty(dataTypeName))
					foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
						if ((mDataType = assembly.GetType(dataTypeName, false)) != null)
							break;

				return mDataType;
			}
			set
			{
				mDataType = value;
				// Type.ToString gives the full name without the assembly, which is why the getter
				// falls back to scanning loaded assemblies.
				mDataTypeName = value == null ? string.Empty : value.ToString();
			}
		}

		/// <summary>
		/// Copies everything but name and filter; headers goes into a new list so the two sets can
		/// be edited separately.
		/// </summary>
		public void CopyTo(DataSheetHeaderSet target)
		{
			target.dataType = dataType;
			target.excelFile = excelFile;
			target.sheetName = sheetName;
			target.headers = new List<string>(headers);
		}
	}

	[Serializable]
	public class DataSheetConfig
	{
		// Header list
		public int headerSetIndex = 0;
		public List<DataSheetHeaderSet> headerSets = new List<DataSheetHeaderSet>();

		// Panel
		public float minColumnWidth = 150.0f;

		// Filter
		public DataSheetFilter filter = new DataSheetFilter();

		/// <summary>
		/// Never returns null: an empty list gets a "Default" set first. Reading it also writes the
		/// clamped index back, e.g. index 5 with 3 sets becomes 2.
		/// </summary>
		public DataSheetHeaderSet headerSet
		{
			get
			{
				if (headerSets.Count == 0)
				{
					DataSheetHeaderSet headerSet = new DataSheetHeaderSet("Default");
					headerSets.Add(headerSet);
				}

				headerSetIndex = Mathf.Clamp(headerSetIndex, 0, headerSets.Count - 1);
				return headerSets[headerSetIndex];
			}
		}

		/// <summary>
		/// Appends the copy as "&lt;name&gt;_Copied" without changing headerSetIndex, so the
		/// selection stays where it was.
		/// </summary>
		public DataSheetHeaderSet CopyHeaderSet(DataSheetHeaderSet source)
		{
			DataSheetHeaderSet result = new DataSheetHeaderSet(source.name + "_Copied");
			source.CopyTo(result);

			headerSets.Add(result);
			return result;
		}

		/// <summary>
		/// Returns the first set with an exact name match, or null when none matches.
		/// </summary>
		public DataSheetHeaderSet GetHeaderSet(string headerSetName)
		{
			foreach (var item in headerSets)
			{
				if (item.name == headerSetName)
					return item;
			}

			return null;
		}
	}
}
