namespace NorneFen.Network
{
	/// <summary>
	/// Packet types of the data branches, as the packet type argument of [PacketData]; each is the
	/// BasePacketType of the same name.
	/// </summary>
	public enum NetworkBranch : byte
	{
		userData = (byte)BasePacketType.UserData,
		templateInstance = (byte)BasePacketType.TemplateInstance,
		tInstanceSubData = (byte)BasePacketType.TInstanceSubData,
	}
}
