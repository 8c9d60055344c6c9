/*
 * Sends an update of a user's record. Send_Data, Send_Name and Send_Device each call Send with
 * only their own fields set and the rest null. Send copies every field into a packet from
 * NetworkManager, storing the DataAccessLevel as an int, then sends it.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Update

/// <summary>
/// UserData_Update Request の PacketData
/// </summary>
[PacketData("UserData_Update", NetworkBranch.userData, NetworkType.update)]
public class UpdateUserDataRequest : RequestPacketData
{
    public UpdateUserDataRequest() : base() { }

    [PacketDataMember(1)]
    public Guid UserId;
    [PacketDataMember(2)]
    public string UserName;
    [PacketDataMember(3)]
    public string LastDevice;
    [PacketDataMember(4)]
    public string Key;
    [PacketDataMember(5)]
    public string Value;
    [PacketDataMember(6)]
    public int Access;


    public override void Clear()
    {
        base.Clear();

        this.UserId = Guid.Empty;
        this.UserName = string.Empty;
        this.LastDevice = string.Empty;
        this.Key = string.Empty;
        this.Value = string.Empty;
        this.Access = 0;
    }

    public static void Send_Data(Guid userId, string key, string value, DataAccessLevel access, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        // Name and device are passed as null, so only the key, value and access level carry
        // values.
        Send(userId, null, null, key, value, access, onResponse);
    }

    public static void Send_Name(Guid userId, string userName, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        // Access is fixed to Private when only the name is sent; Send_Device does the same.
        Send(userId, userName, null, null, null, DataAccessLevel.Private, onResponse);
    }

    public static void Send_Device(Guid userId, string lastDevice, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        Send(userId, null, lastDevice, null, null, DataAccessLevel.Private, onResponse);
    }

    /// <summary>
    /// Any of the strings may be null, and the helpers above rely on that.
    /// </summary>
    public static void Send(Guid userId, string userName, string lastDevice, string key, string value, DataAccessLevel access, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        var req = NetworkManager.instance.NewRequestPacket(typeof(UpdateUserDataRequest), onResponse);
        var data = req.packetData as UpdateUserDataRequest;
        data.UserId = userId;
        data.UserName = userName;
        data.LastDevice = lastDevice;
        data.Key = key;
        data.Value = value;
        // The enum is stored as its integer value in the Access member, and Clear resets it to 0.
        data.Access = (int)access;

        NetworkManager.instance.SendRequest(req);
    }
}
}
