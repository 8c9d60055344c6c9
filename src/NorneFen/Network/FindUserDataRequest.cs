/*
 * Sends a lookup of users by an SnsType and SnsId pair; the matching ids come back in
 * FindUserDataResponse.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Find
   
[PacketData("UserData_Find", NetworkBranch.userData, NetworkType.find)]
public class FindUserDataRequest : RequestPacketData
{
    public FindUserDataRequest() : base() { }

    [PacketDataMember(1)]
    public string SnsType;
    [PacketDataMember(2)]
    public string SnsId;

    public override void Clear()
    {
        base.Clear();

        this.SnsType = string.Empty;
        this.SnsId = string.Empty;
    }

    /// <summary>
    /// Takes a packet from NetworkManager with the callbacks attached, fills both fields, then
    /// sends it.
    /// </summary>
    public static void Send(string snsType, string snsId, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        var req = NetworkManager.instance.NewRequestPacket(typeof(FindUserDataRequest), onResponse);
        var data = req.packetData as FindUserDataRequest;
        data.SnsType = snsType;
        data.SnsId = snsId;

        NetworkManager.instance.SendRequest(req);
    }
}
}
