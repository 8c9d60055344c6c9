using System.Collections.Generic;

namespace NorneFen.Network
{
	/// <summary>
	/// Raw packet of ClientPUN: the Photon operation parameters, keyed by byte. The header takes
	/// the PacketData keys (249 to 255), each sent member its parameter code; a member marked
	/// isJson travels as JSON text.
	/// </summary>
	public class RawPacketPUN : IRawPacketData
	{
		public PacketBase packet { get; set; }

		public Dictionary<byte, object> parameters = new Dictionary<byte, object>();

		/// <summary>Photon parameters as JSON, for logs.</summary>
		public static string ToJson(Dictionary<byte, object> parameters)
		{
			return JsonDotNetHelper.ToJson(parameters);
		}

		public void ClearPacket()
		{
			packet = null;
			if (parameters == null)
				parameters = new Dictionary<byte, object>();
			else
				parameters.Clear();
		}

		/// <summary>Writes the header and the container's sent members that match the flags.</summary>
		public void UpdatePacket(IDataContainer dataContainer, List<string> flags)
		{
			if (packet != null)
			{
				parameters[(byte)PacketData.PacketType] = packet.packetType;
				parameters[(byte)PacketData.PacketOp] = packet.packetOp;
				parameters[(byte)PacketData.PacketId] = packet.packetId;
			}

			RawPacketMembers.Write(parameters, item => item.networkData.parameterCode, dataContainer, flags);
		}

		/// <summary>
		/// Sets the container's sent members found in the parameters, and a response's
		/// isLastPacket from the header. False, with the error, when a value can't be set.
		/// </summary>
		public bool ParsePacket(IDataContainer dataContainer, ref string error)
		{
			object value;
			ResponsePacket response = packet as ResponsePacket;
			if (response != null && parameters.TryGetValue((byte)PacketData.IsLastPacket, out value) && value is bool)
				response.isLastPacket = (bool)value;

			return RawPacketMembers.Read(parameters, item => item.networkData.parameterCode, false, dataContainer, "RawPacketPUN.ParsePacket()", ref error);
		}

		public string ToJson()
		{
			return ToJson(parameters);
		}

		public void FromJson(string json)
		{
			parameters = JsonDotNetHelper.FromJson<Dictionary<byte, object>>(json) ?? new Dictionary<byte, object>();
		}
	}
}
