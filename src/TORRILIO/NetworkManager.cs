/*
 * Registers the game's Auto and GoldRank packet types after the framework's own. The Auto request
 * and response classes register in pairs, and each pair carries matching PacketData attributes.
 */
using NorneFen;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace TORRILIO
{
	public class NetworkManager : global::NorneFen.Network.NetworkManager
	{
		protected override void RegisterPackets()
		{
			base.RegisterPackets();
			RegisterPacket(typeof(AutoRequest));
			RegisterPacket(typeof(AutoResponse));
			RegisterPacket(typeof(UpdateAutoRequest));
			RegisterPacket(typeof(UpdateAutoResponse));
			RegisterPacket(typeof(AutoResultRequest));
			RegisterPacket(typeof(AutoResultResponse));
			RegisterPacket(typeof(GoldRankStartRequest));
			RegisterPacket(typeof(GoldRankStartResponse));
			RegisterPacket(typeof(GoldRankResultRequest));
			RegisterPacket(typeof(GoldRankResultResponse));
			RegisterPacket(typeof(GoldRankUpdateRequest));
			RegisterPacket(typeof(GoldRankUpdateResponse));
		}
	}
}
