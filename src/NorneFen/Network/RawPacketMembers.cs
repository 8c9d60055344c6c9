using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NorneFen.Network
{
	/// <summary>
	/// What the raw packets that keep their values in a dictionary share: the container's sent
	/// members written under, and read back from, each member's key (a member marked isJson
	/// travels as JSON text).
	/// </summary>
	public static class RawPacketMembers
	{
		/// <summary>Writes the container's sent members that match the flags.</summary>
		public static void Write<TKey>(Dictionary<TKey, object> values, Func<DataManager.DataItem, TKey> keyOf, IDataContainer dataContainer, List<string> flags)
		{
			DataManager.DataClass dataClass = DataManager.instance.GetDataClass(dataContainer.GetType());
			if (dataClass == null)
				return;
			for (int i = 0; i < dataClass.networkDataItemList.Count; ++i)
			{
				DataManager.DataItem item = dataClass.networkDataItemList[i];
				if (!item.networkData.HasFlag(flags))
					continue;
				object value = item.GetValue(dataContainer);
				values[keyOf(item)] = item.networkData.isJson ? JsonDotNetHelper.ToJson(value) : value;
			}
		}

		/// <summary>
		/// Sets the container's sent members found in the values; with convertTypes, a value of
		/// another type is converted through Json.NET. False, with the error (which starts with
		/// caller), when a value can't be set.
		/// </summary>
		public static bool Read<TKey>(Dictionary<TKey, object> values, Func<DataManager.DataItem, TKey> keyOf, bool convertTypes, IDataContainer dataContainer, string caller, ref string error)
		{
			DataManager.DataClass dataClass = DataManager.instance.GetDataClass(dataContainer.GetType());
			if (dataClass == null)
			{
				error = caller + " : (" + dataContainer.GetType() + ") is not a data class";
				return false;
			}
			for (int i = 0; i < dataClass.networkDataItemList.Count; ++i)
			{
				DataManager.DataItem item = dataClass.networkDataItemList[i];
				object value;
				if (!values.TryGetValue(keyOf(item), out value))
					continue;
				try
				{
					if (item.networkData.isJson && value is string)
						value = Newtonsoft.Json.JsonConvert.DeserializeObject((string)value, item.dataType, JsonDotNetHelper.serializer_Default.jsonSettings);
					else if (convertTypes && value != null && !item.dataType.IsInstanceOfType(value))
						value = JToken.FromObject(value).ToObject(item.dataType, JsonDotNetHelper.serializer_Default.jsonSerializer);
					item.SetValue(dataContainer, value);
				}
				catch (Exception e)
				{
					error = caller + " : (" + dataContainer.GetType() + "." + item.dataName + ") " + e.Message;
					return false;
				}
			}
			return true;
		}
	}
}
