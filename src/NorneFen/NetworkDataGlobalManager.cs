/*
 * Routes an incoming packet by id to its INetworkDataManager, which looks up the data container
 * for the packet and creates one when none exists. A missing manager or a failed creation is
 * logged and stops processing.
 */
using System.Collections.Generic;
using NorneFen.Network;

namespace NorneFen
{
	public static class NetworkDataGlobalManager
	{
		static Dictionary<int, INetworkDataManager> mNetworkDataManagers = new Dictionary<int, INetworkDataManager>();

		/// <summary>
		/// Null when no manager is registered under the packet id.
		/// </summary>
		public static INetworkDataManager GetNetworkDataManager(int packetId)
		{
			INetworkDataManager networkDataManager = null;
			if (!mNetworkDataManagers.TryGetValue(packetId, out networkDataManager))
				return null;
			return networkDataManager;
		}

		public static void ProcessPacket(int packetId, IPacketData packetData)
		{
			INetworkDataManager networkDataManager = GetNetworkDataManager(packetId);
			if (networkDataManager == null)
			{
				LogMon.LogError("NetworkDataGlobalManager.ProcessPacket() error : can't find NetworkDataManager packetId (" + packetId + ") !!!");
				return;
			}

			IDataContainer dataContainer = networkDataManager.GetNetworkData(packetData);
			if (dataContainer == null)
			{
				dataContainer = networkDataManager.CreateNetworkData(packetData);
				if (dataContainer == null)
				{
					LogMon.LogError("NetworkDataGlobalManager.ProcessPacket() error : CreateNetworkData() failed packetId (" + packetId + ") !!!");
					return;
				}
			}
		}
	}
} // namespace
