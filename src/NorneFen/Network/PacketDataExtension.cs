namespace NorneFen.Network
{
	public static class PacketDataExtension
	{
		/// <summary>The packet data's members marked [PacketDataMember], as JSON, through Json.NET.</summary>
		public static string ToJson(this IPacketData packetData, bool pretty = false)
		{
			return JsonDotNetHelper.NetworkDataToJson(packetData, null, pretty);
		}
	}
}
