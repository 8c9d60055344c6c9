/*
 * Server reply to UpdateAutoRequest with a success flag. RequestUserId reads the user id from the
 * request packet this response answers.
 */
using System;
using NorneFen.Network;

namespace TORRILIO
{
	[PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Update)]
	public class UpdateAutoResponse : ResponsePacketData
	{

		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public Guid CharacterId;
		[PacketDataMember(3)]
		public bool UpdateSuccess;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			CharacterId = Guid.Empty;
			UpdateSuccess = false;
		}

		public Guid RequestUserId => (requestPacket.packetData as UpdateAutoRequest).UserId;
	}
}
