/*
 * Two packet type codes, Auto 101 and GoldRank 102.
 */
namespace TORRILIO
{
	public enum PacketType
	{
		Auto = 101,
		GoldRank = 102,
	}
}
