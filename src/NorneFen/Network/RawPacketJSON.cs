using System.Collections.Generic;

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

			RawPacketMembers.Write(json, item => item.dataName, dataContainer, flags);
		}

		/// <summary>
		/// Sets the container's sent members found by name, converting JSON values through
		/// Json.NET. False, with the error, when a value can't be set.
		/// </summary>
		public bool ParsePacket(IDataContainer dataContainer, ref string error)
		{
			return RawPacketMembers.Read(json, item => item.dataName, true, dataContainer, "RawPacketJSON.ParsePacket()", ref error);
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
