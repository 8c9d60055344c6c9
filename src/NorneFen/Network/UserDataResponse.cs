/*
 * Applies one user's record from the server to the local user object fetched from LoginManager.
 * Each Datas entry is parsed into a DataStorageValue and stored under its key. The SNS user list
 * is rebuilt from SnsIds. OnLoadUserData then receives the response's error string.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// UserData.Data

[PacketData("UserData_Data", NetworkBranch.userData, NetworkType.data)]
public class UserDataResponse : ResponsePacketData
{
    public UserDataResponse() : base() { }
    [PacketDataMember(1)]
    public Guid UserId;
    [PacketDataMember(2)]
    public string UserName;
    [PacketDataMember(3)]
    public string LastDevice;
    [PacketDataMember(4)]
    public Dictionary<string, string> SnsIds = new Dictionary<string, string>();
    [PacketDataMember(5)]
    public Dictionary<string, string> Datas = new Dictionary<string, string>();

    public override void Clear()
    {
        base.Clear();

        this.UserId = Guid.Empty;
        this.UserName = string.Empty;
        this.LastDevice = string.Empty;
        this.SnsIds.Clear();
        this.Datas.Clear();
    }
    public override void OnPostReceive(ResponsePacket response)
    {
        base.OnPostReceive(response);

        // The true argument is passed to GetUser for the user named by UserId before any data is
        // applied.
        var user = LoginManager.instance.GetUser(this.UserId, true);
        if (Datas != null)
        {
            if (Datas != null)
            {
                foreach (var kv in Datas)
                {
                    var value = new DataStorageValue();
                    // An entry that fails to parse is logged and skipped; the remaining entries
                    // are still stored.
                    if (!DataStorageValue.TryParseValue(kv.Value, ref value))
                    {
                        LogMon.LogWarning("UserDataResponse.OnPostReceive() warning : can't parse data '" + kv.Value + "' !!!");
                        continue;
                    }

                    user.SetStorageData(kv.Key, value);
                }
            }

            if (SnsIds != null)
            {
                // Existing SNS users are cleared first, so the list is rebuilt from SnsIds rather
                // than added to; an empty dictionary leaves it empty.
                user.ClearSnsUser();
                foreach (var kv in SnsIds)
                {
                    var snsUser = SNS.SNSManager.instance.GetUser(kv.Key, kv.Value, true);
                    user.AddSnsUser(snsUser);
                }
            }
        }

        // Runs on every call, after both updates and even when Datas is null, with the response's
        // error string.
        user.OnLoadUserData(response.errorString);
    }
}
}
