/*
 * Declares a manager that creates or looks up data containers from an IPacketData, and exposes an
 * int packetId.
 */
using NorneFen.Network;

namespace NorneFen
{
    //============================================================
    public interface INetworkDataManager
    {
        int packetId { get; }

        IDataContainer CreateNetworkData(IPacketData packetData);
        IDataContainer GetNetworkData(IPacketData packetData);
    }
}
