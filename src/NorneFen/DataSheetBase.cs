/*
 * Abstract base for a data sheet that keeps its settings (config), its rows (itemList) and the
 * containers those rows map to (dataContainers). Subclasses supply the data type, title and key,
 * build the header list, find, add, remove and filter containers, and convert rows and containers
 * in both directions, as well as export to CSV. The virtual hooks do nothing unless a subclass
 * overrides them.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



namespace NorneFen
{
	[Serializable]
	public abstract class DataSheetBase
	{
		public DataSheetConfig config = new DataSheetConfig();

		public List<DataSheetItem> itemList = new List<DataSheetItem>();

		public List<IDataContainer> dataContainers = new List<IDataContainer>();

		public abstract Type dataType { get; }

		public abstract string title { get; }

		public abstract string key { get; }

		protected abstract void _BuildDataContainers();

		public abstract List<string> BuildHeaders(out int startHeaderIndex, out int endHeaderIndex);

		public abstract IDataContainer GetItemContainer(string keyValue);

		public abstract IDataContainer AddContainer(IDataContainer template);

		public abstract void RemoveContainer(IDataContainer item);

		public abstract bool FilterContains(IDataContainer container);

		public abstract void ExportToContainer();

		public abstract bool ExportToContainer(DataSheetItem item, IDataContainer container);

		public abstract void ExportToCSV(string filePath);


		public abstract void ImportFromContainer();

		public abstract DataSheetItem ImportFromContainer(IDataContainer container);


		public virtual void OnChanged()
		{
		}

		public virtual void OnDrawTopMenu()
		{
		}

		public virtual void OnDrawBottomMenu()
		{
		}

		public virtual void RebuildDataContainer(IDataContainer container) { }

		/// <summary>
		/// Public entry point that only forwards to the subclass's _BuildDataContainers, so callers
		/// never reach the protected step directly.
		/// </summary>
		public void BuildDataContainers()
		{
			_BuildDataContainers();
		}
	}
}
