/*
 * Reply to a user data update, with no fields of its own.
 */
namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Update

/// <summary>
/// UserData_Update Response の PacketData
/// </summary>
[PacketData("UserData_Update", NetworkBranch.userData, NetworkType.update)]
public class UpdateUserDataResponse : ResponsePacketData
{
    public UpdateUserDataResponse() : base() { }

    /// <summary>
    /// Reads the user id from the linked request, so requestPacket must be set and must hold an
    /// UpdateUserDataRequest.
    /// </summary>
    public System.Guid RequestUserId { get { return (this.requestPacket.packetData as UpdateUserDataRequest).UserId; } }
}
}
