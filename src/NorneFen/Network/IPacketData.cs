/*
 * Data container exposing a packet, its network data containers, and a Clear method.
 */
namespace NorneFen.Network
{
    public interface IPacketData : IDataContainer
    {
        PacketBase packet { get; }
        INetworkDataContainer[] dataContainers { get; }

        void Clear();
    }
}
