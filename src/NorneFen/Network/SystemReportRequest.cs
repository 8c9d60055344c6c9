/*
 * Sends a report about a character, carrying the character's user id, instance id and name
 * together with a free-text description. The response has no fields of its own and only defers to
 * its base class, and the dummy reply is the base one unchanged.
 */
using System;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Report)]
	public class SystemReportRequest : RequestPacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		[PacketDataMemberAttribute(2)]
		public Guid CharacterId;

		[PacketDataMemberAttribute(3)]
		public string CharacterName;

		[PacketDataMemberAttribute(4)]
		public string Description;

		//--------------------------------------------------------------------------------
		public SystemReportRequest() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;

			CharacterId = Guid.Empty;

			// The text fields are reset to empty strings rather than null.
			CharacterName = string.Empty;

			Description = string.Empty;
		}

		//--------------------------------------------------------------------------------
		public static void Send(GDK.Character character, string description, Action<RequestPacket, ResponsePacket> onResponse)
		{
			// The packet is created before the character is read, so a null character throws
			// NullReferenceException after creation and SendRequest is not reached.
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemReportRequest), onResponse);
			var request = packet.packetData as SystemReportRequest;
			{
				request.UserId = character.userId;
				request.CharacterId = character.instanceId;
				request.CharacterName = character.characterName;

				// The description is sent as given, without trimming or a length check.
				request.Description = description;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var data = response.packetData as SystemReportResponse;
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Report)]
	public class SystemReportResponse : ResponsePacketData
	{
		//--------------------------------------------------------------------------------
		public SystemReportResponse() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();
		}

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);
		}
	}
}
