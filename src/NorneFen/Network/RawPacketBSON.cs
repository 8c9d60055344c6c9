namespace NorneFen.Network
{
	/// <summary>
	/// Raw packet of the P2P transports: the packet's values keyed by name, as RawPacketJSON; the
	/// transport writes them out as BSON (JsonDotNetHelper.ToBson).
	/// </summary>
	public class RawPacketBSON : RawPacketJSON
	{
	}
}
