using System;

namespace NorneFen.Network
{
	/// <summary>
	/// Marks a request or response packet data class with its packet type and op. Request and
	/// response of one exchange carry the same values, which is how they pair up. DataManager finds
	/// it as a NetworkDataContainerAttribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PacketDataAttribute : NetworkDataContainerAttribute
	{
		/// <summary>Name of the exchange, for reading only.</summary>
		public readonly string name;

		public PacketDataAttribute(string name, byte packetType, byte packetOp) : base(packetType, packetOp)
		{
			this.name = name;
		}

		public PacketDataAttribute(string name, NetworkBranch branch, NetworkType type) : this(name, (byte)branch, (byte)type)
		{
		}
	}
}
