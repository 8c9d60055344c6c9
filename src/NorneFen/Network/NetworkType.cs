namespace NorneFen.Network
{
	/// <summary>
	/// Packet ops of the data branches, as the packet op argument of [PacketData]; each is the
	/// BasePacketOp of the same name.
	/// </summary>
	public enum NetworkType : byte
	{
		data = (byte)BasePacketOp.Data,
		update = (byte)BasePacketOp.Update,
		delete = (byte)BasePacketOp.Delete,
		find = (byte)BasePacketOp.Find,
	}
}
