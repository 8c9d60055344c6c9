/*
 * Raw packet holder with a settable packet. It updates from a data container with string flags,
 * parses into a container while reporting errors through ref, and converts to and from JSON.
 */
using System.Collections.Generic;

namespace NorneFen.Network
{
    public interface IRawPacketData
    {
        PacketBase packet { get; set; }

        void ClearPacket();
        void UpdatePacket(IDataContainer dataContainer, List<string> flags);
        bool ParsePacket(IDataContainer dataContainer, ref string error);

        string ToJson();
        void FromJson(string json);
    }
}
