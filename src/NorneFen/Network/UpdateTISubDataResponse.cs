/*
 * Handles the reply to a sub data save. OnReceive turns NORECORD into OK before the base step. On
 * the last packet only, OnPostReceive resets the sub data's saving state with a success flag and
 * notifies it through OnSavedNetworkData.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TInstanceSubData.Update

[PacketData("TInstanceSubData_Update", NetworkBranch.tInstanceSubData, NetworkType.update)]
public class UpdateTISubDataResponse : ResponsePacketData
{
    public UpdateTISubDataResponse() : base() { }

    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember(2)]
    public Guid InstanceId;
    [PacketDataMember(3)]
    public string SubDataType;
    [PacketDataMember((byte)TISDPacketType.SubDataName)]
    public string SubDataName;
   
    public ITemplateInstanceSubData subData
    {
        get
        {
            return TemplateInstanceSubDataExtension.GetSubData(TemplateType, InstanceId, SubDataName);
        }
    }

    /// <summary>
    /// Resolves the sub data through the request's own keys and returns null when no
    /// UpdateTISubDataRequest is linked.
    /// </summary>
    public ITemplateInstanceSubData requestedSubData
    {
        get
        {
            var req = requestPacket == null ? null : requestPacket.packetData as UpdateTISubDataRequest;
            if (req == null) return null;

            return req.subData;
        }
    }

    public override void Clear()
    {
        base.Clear();

        this.TemplateType = string.Empty;
        this.InstanceId = Guid.Empty;
        this.SubDataType = string.Empty;
        this.SubDataName = string.Empty;
    }

    public override void OnReceive(Network.ResponsePacket response)
    {
        // Rewritten before base.OnReceive, so every later step treats a missing record as a
        // successful save.
        if (response.errorCode == NetworkErrorCode.NORECORD)
            response.errorCode = NetworkErrorCode.OK;

        base.OnReceive(response);
    }
    public override void OnPostReceive(ResponsePacket response)
    {
        base.OnPostReceive(response);

        // Earlier packets of a multi-packet reply return here; only the final packet ends the
        // save.
        if (!response.isLastPacket)
			return;

        var subData = this.subData;
        if (response.errorCode != NetworkErrorCode.OK)
        {
            if (subData != null)
            {
                subData.ResetSavingNetworkData(false);
                subData.OnSavedNetworkData(response);
            }
            else
            {
                // On error, falls back to the requested sub data so its saving state is still
                // reset when the reply's keys resolve nothing.
                var req = requestedSubData;
                if (req != null)
                {
                    req.ResetSavingNetworkData(false);
                    req.OnSavedNetworkData(response);
                }
            }
            return;
        }

        if (subData != null)
        {
            subData.ResetSavingNetworkData(true);
            subData.OnSavedNetworkData(response);
        }
    }
}
}
