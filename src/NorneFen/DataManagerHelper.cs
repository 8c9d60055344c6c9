/*
 * Builds, for use in the editor, a text listing with one line per data item of every type in the
 * executing assembly that implements IDataContainer, and stores it in prebuildResult.
 * BuildDataItems clears the DataManager's editor data and walks the assembly's types, asking
 * DataManager for each type's DataClass. Each DataClass goes to BuildDataItem, which picks one of
 * the class's two item dictionaries by buildOnlyObservable and appends one formatted line per
 * item.
 */
namespace NorneFen
{
	using System;
    using System.Reflection;

    using UnityEngine;
	using System.Collections;
    using System.Collections.Generic;

    using DataItem = DataManager.DataItem;
	using DataClass = DataManager.DataClass;

	public class DataManagerHelper : MonoBehaviour
	{
		public TextAsset prebuildFormat;
		public UnityEngine.Object prebuildFile;
		public bool buildOnlyObservable;
		
		[EditorButton("BuildDataItems")]
		public bool buildDataItems;
		
		public string prebuildResult;

		public void BuildDataItems()
		{
			// Both inspector references must be set; otherwise nothing is cleared and the previous
			// result is kept.
			if (prebuildFile == null || prebuildFormat == null)
				return;

			// 기존 데이터 정보 모두 삭제
			ManagerBase<DataManager>.instance.ClearForEditor();
			prebuildResult = string.Empty;

			Assembly assembly = Assembly.GetExecutingAssembly();
			Type dataContainerType = typeof(IDataContainer);
			
			Type[] typeList = assembly.GetTypes();
			for (int i = 0; i < typeList.Length; i++)
			{
				Type type = typeList[i];
				if (!dataContainerType.IsAssignableFrom(type))
					continue;
				
				// IsAssignableFrom is also true for IDataContainer itself, so the interface is
				// skipped here.
				if (type == dataContainerType)
					continue;
				
				DataClass dataClass = ManagerBase<DataManager>.instance.GetDataClass(type);
				// A type with no DataClass is logged and skipped, so the listing still covers the
				// other types.
				if (dataClass == null)
				{
					LogMon.LogError("DataManagerHelper.BuildDataItems() error : GetDataClass(" + type + ") failed !!!", null);
					continue;
				}
				
				this.BuildDataItem(dataClass);
			}
		}

		public void BuildDataItem(DataClass dataClass)
		{
			IDictionary<string, DataItem> dataItemDict = (this.buildOnlyObservable) ? dataClass.pureObservableItems : dataClass.pureDataItems;
			foreach (var dataItem in dataItemDict)
				this.BuildDataItem(dataItem.Value);
		}
		
		public void BuildDataItem(DataItem dataItem)
		{
			// Example: item hp of type int in class Player appends
			// "DataManager.DataItemStatic<Player, int> (hp);" and a newline; the item name is
			// written without quotes.
			prebuildResult += "DataManager.DataItemStatic<" + dataItem.parentClass.dataType + ", " + dataItem.dataType + "> (" + dataItem.dataName + ");\n";
		}
	}
}
