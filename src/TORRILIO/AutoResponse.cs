/*
 * Holds the server's answer to an AutoRequest: another user and that user's character (id,
 * template, name), whether it is a dummy, and an elapsed time. Clear resets every field to empty.
 */
using System;
using NorneFen.Network;

namespace TORRILIO
{
	[PacketData("Auto", (byte)PacketType.Auto, (byte)BasePacketOp.Data)]
	public class AutoResponse : ResponsePacketData
	{

		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public Guid CharacterId;
		[PacketDataMember(3)]
		public Guid TemplateId;
		[PacketDataMember(4)]
		public string InstanceName;
		[PacketDataMember(5)]
		public bool IsDummy;
		[PacketDataMember(6)]
		public float ElapsedTime;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			CharacterId = Guid.Empty;
			TemplateId = Guid.Empty;
			InstanceName = string.Empty;
			IsDummy = false;
			ElapsedTime = 0.0f;
		}
	}
}
