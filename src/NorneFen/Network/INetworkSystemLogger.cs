/*
 * Adds a value under a string key to a NetworkSystemLog.
 */
using NorneFen.Network;

namespace NorneFen.Network
{
    public interface INetworkSystemLogger
    {
        void AddSystemLogValue(NetworkSystemLog systemLog, string key);
    }
}
