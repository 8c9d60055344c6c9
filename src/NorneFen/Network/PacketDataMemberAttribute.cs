using System;

namespace NorneFen.Network
{
	/// <summary>
	/// Marks a field or property of a packet data class that is sent; order is its parameter code,
	/// unique within the class. DataManager finds it as a NetworkDataAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class PacketDataMemberAttribute : NetworkDataAttribute
	{
		public PacketDataMemberAttribute(byte order) : base(order)
		{
		}
	}
}
