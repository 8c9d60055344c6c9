/*
 * Carries the user ids matched by the find request.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Find

[PacketData("UserData_Find", NetworkBranch.userData, NetworkType.find)]
public class FindUserDataResponse : ResponsePacketData
{
    public FindUserDataResponse() : base() { }

    [PacketDataMember(1)]
    public Guid[] UserIds;

    public override void Clear()
    {
        base.Clear();

        // Null rather than an empty array after Clear, so readers must check for null.
        this.UserIds = null;
    }
}
}
