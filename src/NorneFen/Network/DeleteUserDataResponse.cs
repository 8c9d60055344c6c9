/*
 * Reply to a user data delete, with no fields of its own.
 */
namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Delete
 
/// <summary>
/// UserData_Delete Response の PacketData
/// </summary>
[PacketData("UserData_Delete", NetworkBranch.userData, NetworkType.delete)]
public class DeleteUserDataResponse : ResponsePacketData
{
    public DeleteUserDataResponse() : base() { }

    /// <summary>
    /// Casts the linked request's data, so requestPacket must be set and must hold a
    /// DeleteUserDataRequest.
    /// </summary>
    public System.Guid RequestUserId { get { return (this.requestPacket.packetData as DeleteUserDataRequest).UserId; } }
}
}
