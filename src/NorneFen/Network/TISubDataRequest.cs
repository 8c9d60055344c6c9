/*
 * Requests the contents of one sub data of a template instance. Send fills the template type,
 * instance id, sub data type and name from the sub data, marks it as loading, then sends.
 * TISubDataResponse later takes it off loading. NewDummyResponse copies the four keys into a dummy
 * reply so that the reply finds the same sub data.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TInstanceSubData.Data

[PacketData("TInstanceSubData_Data", NetworkBranch.tInstanceSubData, NetworkType.data)]
public class TISubDataRequest : RequestPacketData
{
    public TISubDataRequest() : base() { }

    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember(2)]
    public Guid InstanceId;
    [PacketDataMember(3)]
    public string SubDataType;
    [PacketDataMember((byte)TISDPacketType.SubDataName)]
    public string SubDataName;

    /// <summary>
    /// Looked up on each read from TemplateType, InstanceId and SubDataName; SubDataType plays no
    /// part in the lookup.
    /// </summary>
    public ITemplateInstanceSubData subData
    {
        get
        {
            return TemplateInstanceSubDataExtension.GetSubData(TemplateType, InstanceId, SubDataName);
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

    public static void Send(ITemplateInstanceSubData subData, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        var req = NetworkManager.instance.NewRequestPacket(typeof(TISubDataRequest), onResponse);
        var data = req.packetData as TISubDataRequest;
        // The template type comes from the instance's GetNetworkBranchName here.
        // UpdateTISubDataRequest reads the template manager's networkBranchName instead.
        data.TemplateType = subData.templateInstance.GetNetworkBranchName();
        data.InstanceId = subData.templateInstance.instanceId;
        data.SubDataType = subData.GetNetworkBranchName();
        data.SubDataName = subData.subDataName;
        // Marked before sending, so the loading state is already set when a reply arrives.
        subData.AddToLoading();

        NetworkManager.instance.SendRequest(req);
    }

    public override ResponsePacket NewDummyResponse()
    {
        var response = base.NewDummyResponse();
        var req = response.request.packetData as TISubDataRequest;
        var data = response.packetData as TISubDataResponse;
        data.TemplateType = req.TemplateType;
        data.InstanceId = req.InstanceId;
        data.SubDataType = req.SubDataType;
        data.SubDataName = req.SubDataName;
        return response;
    }
}
}
