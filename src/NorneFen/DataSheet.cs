/*
 * Generic base for a sheet of rows, each mapped to a data container of type T. BuildHeaders lists
 * the columns, placing the optional <PreHeader> and <PostHeader> sets around the sheet's own
 * headers. ExportToContainer finds each row's container by its key column and writes the row's
 * values into it, converting strings to the field types. ImportFromContainer rebuilds the rows
 * from the containers' data items. ExportToCSV writes a header line and one quoted line per
 * container, and fields are looked up by column name through DataManager throughout.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace NorneFen
{
    /// <summary>
    /// Subclasses supply _NewContainer and _RemoveContainer. A container that is not a T reaches
    /// them as null through the as casts in AddContainer and RemoveContainer.
    /// </summary>
    [System.Serializable]
    public abstract class DataSheet<T> : DataSheetBase where T : class, IDataContainer
    {
        public override System.Type dataType { get { return typeof(T); } }

        protected abstract T _NewContainer(T template);
        protected abstract void _RemoveContainer(T container);

        protected DataSheet() { }

        /// <summary>
        /// Example: 2 pre headers, 3 of the sheet's own and 1 post header give startHeaderIndex 2
        /// and endHeaderIndex 5, bounding the sheet's own block.
        /// </summary>
        public override List<string> BuildHeaders(out int startHeaderIndex, out int endHeaderIndex)
        {
            List<string> source = new List<string>();

            DataSheetHeaderSet preHeaderSet = config.GetHeaderSet("<PreHeader>");
            DataSheetHeaderSet thisHeaderSet = config.headerSet;
            DataSheetHeaderSet postHeaderSet = config.GetHeaderSet("<PostHeader>");

            // When this sheet's own set is the pre or post set, both extra sets are skipped, so
            // its headers are not listed twice.
            bool preventInclude = thisHeaderSet == preHeaderSet || thisHeaderSet == postHeaderSet;
            if (!preventInclude && preHeaderSet != null)
            {
                source.AddRange(preHeaderSet.headers);
            }

            startHeaderIndex = source.Count;
            source.AddRange(config.headerSet.headers);
            endHeaderIndex = source.Count;

            if (!preventInclude && postHeaderSet != null)
            {
                source.AddRange(postHeaderSet.headers);
            }

            return source;
        }

        public IDataContainer GetItemContainer(DataSheetItem item)
        {
            // A row is matched to its container by the value in the key column; a row without one
            // gives null, which ExportToContainer logs as an error.
            DataSheetValue value = item.GetValue(key);
            if (value == null) return null;

            return GetItemContainer(value.stringValue);
        }

        public override IDataContainer AddContainer(IDataContainer template)
        {
            return _NewContainer(template as T);
        }

        public override void RemoveContainer(IDataContainer item)
        {
            _RemoveContainer(item as T);
        }

        /// <summary>
        /// Base version keeps every container; an override can limit which containers ExportToCSV
        /// writes.
        /// </summary>
        public override bool FilterContains(IDataContainer container)
        {
            return true;
        }

        /// <summary>
        /// A row whose container is missing is logged and skipped. A container is added to
        /// dataContainers only once, even if several rows resolve to it.
        /// </summary>
        public override void ExportToContainer()
        {
            foreach (var sheetItem in itemList)
            {
                IDataContainer itemContainer = GetItemContainer(sheetItem);
                if (!ExportToContainer(sheetItem, itemContainer))
                {
                    LogMon.Log("DataSheet.ExportToContainer() error : ExportToContainer() failed !!!");
                    continue;
                }

                if (!dataContainers.Contains(itemContainer)) dataContainers.Add(itemContainer);
            }
        }

        public override bool ExportToContainer(DataSheetItem item, IDataContainer container)
        {
            if (container == null)
            {
                LogMon.LogError("DataSheet.ExportToContainer() error : can't find item container !!!");
                return false;
            }

            // An unknown header is logged inside ApplySheetValue and the rest of the row is still
            // applied.
            foreach (DataSheetValue sheetValue in item.valueList)
            {
                ApplySheetValue(container, sheetValue);
            }

            return true;
        }

        public override void ExportToCSV(string filePath)
        {
            StreamWriter writer = new StreamWriter(filePath, false);
            if (writer == null)
            {
                LogMon.LogError("DataSheet.ExportToCSV() error : can't create StreamWrite (" + filePath + ") !!!");
                return;
            }

            int unused;
            List<string> columnNames = new List<string>();
            // Only the full header list is needed here, so both out indices go to one discarded
            // variable.
            List<string> headers = BuildHeaders(out unused, out unused);

            DataManager.DataClass dataClass = null;
            // Columns are checked against the header set's data type when it has one, otherwise
            // against T.
            if (config.headerSet.dataType != null)
                dataClass = ManagerBase<DataManager>.instance.GetDataClass(config.headerSet.dataType);
            else
                dataClass = ManagerBase<DataManager>.instance.GetDataClass(dataType);

            writer.Write(key);
            columnNames.Add(key);
            foreach (string header in headers)
            {
                // The key column was already written first, so the loop skips it.
                if (header == key) continue;

                IDataContainer headerContainer = null;
                DataManager.DataItem headerItem;
                // A header with no matching data item, or whose type can't become a string, is
                // left out of the CSV. columnNames records only the headers kept, so every row
                // lines up with the header line.
                if (!ManagerBase<DataManager>.instance.GetDataItem(dataClass, header, ref headerContainer, out headerItem)) continue;
                if (!NorneFen.Util.Converter.CanBeToString(headerItem.dataType)) continue;

                writer.Write("," + header);
                columnNames.Add(header);
            }
            writer.WriteLine(string.Empty);

            foreach (var container in dataContainers)
            {
                if (container == null) continue;
                if (!FilterContains(container)) continue;
                // Containers not derived from the chosen data class are skipped. A container whose
                // key can't be found or converts to null is dropped after an error log, before
                // anything of its line is written.
                if (!container.DataClass().IsDerivedFrom(dataClass.dataType)) continue;

                IDataContainer iter = container;
                object keyValue = null;
                DataManager.DataItem item;
                if (!ManagerBase<DataManager>.instance.GetDataItem(container.DataClass(), key, ref iter, out item))
                {
                    LogMon.LogError("DataSheet.ExportCSV() error : can't find key value of DataContainer !!!");
                    continue;
                }
                // Cells are quoted with embedded quotes doubled, so a"b is written as "a""b".
                if (NorneFen.Util.Converter.Convert(item.GetValue(iter), typeof(string), ref keyValue) && keyValue != null)
                    writer.Write("\"" + keyValue.ToString().Replace("\"", "\"\"") + "\"");
                else
                {
                    LogMon.LogError("DataSheet.ExportCSV() error : key value is null !!!");
                    continue;
                }

                foreach (string header in columnNames)
                {
                    if (header == key) continue;

                    writer.Write(",");
                    iter = container;
                    keyValue = null;
                    // If a column can't be resolved for this container, only its comma is written,
                    // leaving an empty unquoted cell so later columns stay aligned. A value that
                    // fails to convert becomes "".
                    if (!ManagerBase<DataManager>.instance.GetDataItem(container.DataClass(), header, ref iter, out item))
                    {
                        LogMon.LogError("DataSheet.ExportCSV() error : can't find key value (" + header + ") in DataContainer !!!");
                        continue;
                    }

                    object value = item.GetValue(iter);
                    if (NorneFen.Util.Converter.Convert(value, typeof(string), ref keyValue) && keyValue != null)
                        writer.Write("\"" + keyValue.ToString().Replace("\"", "\"\"") + "\"");
                    else
                    {
                        writer.Write("\"\"");
                        continue;
                    }
                }
                writer.WriteLine(string.Empty);
            }

            writer.Close();
        }

        /// <summary>
        /// GameObject and Component fields take the reference stored on the sheet value; enums are
        /// parsed by name, and every other type from the string through Convert.ChangeType, which
        /// throws on text it can't convert to that type. A null string leaves a value-type field as it is.
        /// </summary>
        protected virtual void ApplySheetValue(IDataContainer container, DataSheetValue sheetValue)
        {
            IDataContainer iter = container;
            DataManager.DataItem item;
            ManagerBase<DataManager>.instance.GetDataValue(ref iter, sheetValue.header, out item);
            if (item == null)
            {
                LogMon.LogError("DataSheet.ApplySheetValue() error : can't find DataItem (" + sheetValue.header + ") of DataContainer !!!");
                return;
            }

            if (item.dataType == typeof(GameObject))
            {
                item.SetValue(iter, sheetValue.gameObject);
            }
            else if(item.dataType.IsSubclassOf(typeof(Component)))
            {
                item.SetValue(iter, sheetValue.component);
            }
            else if (item.dataType.IsEnum && sheetValue.stringValue != null)
            {
                item.SetValue(iter, System.Enum.Parse(item.dataType, sheetValue.stringValue));
            }
            else if (sheetValue.stringValue != null || !item.dataType.IsValueType)
            {
                item.SetValue(iter, System.Convert.ChangeType(sheetValue.stringValue, item.dataType));
            }
        }

        public override void ImportFromContainer()
        {
            // Rebuilds the rows from scratch, one per container in dataContainers order, then
            // raises OnChanged.
            itemList.Clear();

            foreach (IDataContainer container in dataContainers)
            {
                DataSheetItem item = ImportFromContainer(container);
                itemList.Add(item);
            }

            OnChanged();
        }

        /// <summary>
        /// Passes exceptChild as true, so references to the container's own child objects are left
        /// out.
        /// </summary>
        public override DataSheetItem ImportFromContainer(IDataContainer container)
        {
            return ImportFromContainer(container, true);
        }
        public DataSheetItem ImportFromContainer(IDataContainer container, bool exceptChild)
        {
            DataSheetItem item = new DataSheetItem();

            // Each data item becomes a column named by its full name; columns for which
            // MakeSheetValue returns null are omitted from the row.
            DataManager.DataItemEnumerator iter = container.DataClass().GetEnumerable(false).GetEnumerator() as DataManager.DataItemEnumerator;
            while (iter.MoveNext())
            {
                DataSheetValue sheetValue = MakeSheetValue(container, iter.fullName, exceptChild);
                if (sheetValue != null) item.SetValue(sheetValue);
            }

            return item;
        }

        protected virtual DataSheetValue MakeSheetValue(IDataContainer container, string column, bool exceptChild)
        {
            IDataContainer iter = container;
            DataManager.DataItem item;
            // Null when the container isn't a Component, which turns off the child checks below.
            Component parentOn = container as Component;
            object value = ManagerBase<DataManager>.instance.GetDataValue(ref iter, column, out item);

            DataSheetValue sheetValue = null;
            if (item.dataType == typeof(GameObject))
            {
                if (value != null && exceptChild && (parentOn != null) && (((GameObject)value).transform.IsChildOf(parentOn.transform)))
                {
                    // parent가 children인 경우는 export 하지 않는다
                    return null;
                }

                sheetValue = new DataSheetValue(column, value as GameObject);
            }
            else if (item.dataType.IsSubclassOf(typeof(Component)))
            {
                if (value != null && exceptChild && (parentOn != null) && (((Component)value).transform.IsChildOf(parentOn.transform)))
                {
                    // parent가 children인 경우는 export 하지 않는다
                    return null;
                }

                sheetValue = new DataSheetValue(column, value as Component);
            }
            else
            {
                // Other types are stored as ToString text for ApplySheetValue to parse back; a
                // null value stays null.
                sheetValue = new DataSheetValue(column, value == null ? null : value.ToString());
            }

            return sheetValue;
        }
    }
}
