/*
 * Requests stored data for one or more users by a key string. The single-id overload wraps the id
 * in a one-element array and forwards to the array form.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Data

[PacketData("UserData_Data", NetworkBranch.userData, NetworkType.data)]
public class UserDataRequest : RequestPacketData
{
    public UserDataRequest() : base() { }
    [PacketDataMember(1)]
    public Guid[] UserIds;
    [PacketDataMember(2)]
    public string Keys;

    public override void Clear()
    {
        base.Clear();

        this.UserIds = null;
        this.Keys = string.Empty;
    }
    public static void Send(Guid userId, string keys, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        // For example, one id G becomes the array { G }, so both overloads send the same packet
        // shape.
        Send(new Guid[] { userId }, keys, onResponse);
    }

    public static void Send(Guid[] userIds, string keys, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        var req = NetworkManager.instance.NewRequestPacket(typeof(UserDataRequest), onResponse);
        var data = req.packetData as UserDataRequest;
        data.UserIds = userIds;
        data.Keys = keys;

        NetworkManager.instance.SendRequest(req);
    }

    /// <summary>
    /// The dummy reply gets only the first requested id; for example, asking for ids A and B yields
    /// a dummy reply for A. An empty UserIds array makes the index throw.
    /// </summary>
    public override ResponsePacket NewDummyResponse()
    {
        var response = base.NewDummyResponse();
        var data = response.packetData as UserDataResponse;
        data.UserId = this.UserIds[0];
        return response;
    }
}
}
