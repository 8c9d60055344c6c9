/*
 * Sends a request to delete stored user data. Send takes a packet from NetworkManager with the
 * callbacks attached, sets the user id and key string, and sends it.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Delete

/// <summary>
/// UserData_Delete Request の PacketData
/// </summary>
[PacketData("UserData_Delete", NetworkBranch.userData, NetworkType.delete)]
public class DeleteUserDataRequest : RequestPacketData
{
    public DeleteUserDataRequest() : base() { }

    [PacketDataMember(1)]
    public Guid UserId;
    [PacketDataMember(2)]
    public string Keys;

    /// <summary>
    /// Resets both fields so a reused packet carries no earlier user's id or keys.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        this.UserId = Guid.Empty;
        this.Keys = string.Empty;
    }

    public static void Send(Guid userId, string keys, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        var req = NetworkManager.instance.NewRequestPacket(typeof(DeleteUserDataRequest), onResponse);
        var data = req.packetData as DeleteUserDataRequest;
        data.UserId = userId;
        data.Keys = keys;

        NetworkManager.instance.SendRequest(req);
    }
}
}
