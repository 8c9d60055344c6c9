using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace NorneFen.Network
{
	/// <summary>
	/// Raw packet of the JSON clients: the packet's values keyed by name. The header takes the
	/// names PacketType, PacketOp and PacketId, each sent member its own name; a member marked
	/// isJson travels as JSON text.
	/// </summary>
	public class RawPacketJSON : IRawPacketData
	{
		public PacketBase packet { get; set; }

		public Dictionary<string, object> json = new Dictionary<string, object>();

		public void ClearPacket()
		{
			packet = null;
			json.Clear();
		}

		/// <summary>Writes the header and the container's sent members that match the flags.</summary>
		public void UpdatePacket(IDataContainer dataContainer, List<string> flags)
		{
			if (packet != null)
			{
				json["PacketType"] = packet.packetType;
				json["PacketOp"] = packet.packetOp;
				json["PacketId"] = packet.packetId;
			}

			DataManager.DataClass dataClass = DataManager.instance.GetDataClass(dataContainer.GetType());
			if (dataClass == null)
				return;
			for (int i = 0; i < dataClass.networkDataItemList.Count; ++i)
			{
				DataManager.DataItem item = dataClass.networkDataItemList[i];
				if (!item.networkData.HasFlag(flags))
					continue;
				object value = item.GetValue(dataContainer);
				json[item.dataName] = item.networkData.isJson ? JsonDotNetHelper.ToJson(value) : value;
			}
		}

		/// <summary>
		/// Sets the container's sent members found by name, converting JSON values through
		/// Json.NET. False, with the error, when a value can't be set.
		/// </summary>
		public bool ParsePacket(IDataContainer dataContainer, ref string error)
		{
			DataManager.DataClass dataClass = DataManager.instance.GetDataClass(dataContainer.GetType());
			if (dataClass == null)
			{
				error = "RawPacketJSON.ParsePacket() : (" + dataContainer.GetType() + ") is not a data class";
				return false;
			}
			for (int i = 0; i < dataClass.networkDataItemList.Count; ++i)
			{
				DataManager.DataItem item = dataClass.networkDataItemList[i];
				object value;
				if (!json.TryGetValue(item.dataName, out value))
					continue;
				try
				{
					if (item.networkData.isJson && value is string)
						value = Newtonsoft.Json.JsonConvert.DeserializeObject((string)value, item.dataType, JsonDotNetHelper.serializer_Default.jsonSettings);
					else if (value != null && !item.dataType.IsInstanceOfType(value))
						value = JToken.FromObject(value).ToObject(item.dataType, JsonDotNetHelper.serializer_Default.jsonSerializer);
					item.SetValue(dataContainer, value);
				}
				catch (Exception e)
				{
					error = "RawPacketJSON.ParsePacket() : (" + dataContainer.GetType() + "." + item.dataName + ") " + e.Message;
					return false;
				}
			}
			return true;
		}

		public string ToJson()
		{
			return JsonDotNetHelper.ToJson(json);
		}

		public void FromJson(string json)
		{
			this.json = JsonDotNetHelper.FromJson<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
		}
	}
}
