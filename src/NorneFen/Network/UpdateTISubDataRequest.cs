/*
 * Sends a save of one sub data of a template instance. Send records the sub data's debug info as
 * an exception log value while it builds and sends the packet with the template type, instance id,
 * sub data type and name. The stored flush flag changes the resend behaviour. subData and
 * dataContainers resolve the sub data again from the stored keys on every read. NewDummyResponse
 * copies the keys into a dummy reply.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TInstanceSubData.Update

[PacketData("TInstanceSubData_Update", NetworkBranch.tInstanceSubData, NetworkType.update)]
public class UpdateTISubDataRequest : RequestPacketData
{
    public UpdateTISubDataRequest() : base() { }

    /// <summary>
    /// Set only by Send and reset by Clear. It carries no PacketDataMember attribute, unlike the
    /// keys below.
    /// </summary>
    private bool mIsFlush;

    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember(2)]
    public Guid InstanceId;
    [PacketDataMember(3)]
    public string SubDataType;
    [PacketDataMember((byte)TISDPacketType.SubDataName)]
    public string SubDataName;

    /// <summary>
    /// A flush forces automatic resend and turns off updating on resend; otherwise both follow the
    /// base class. For example, isFlush true gives autoResend true and updateOnResend false.
    /// </summary>
    public override bool autoResend { get { return mIsFlush ? true : base.autoResend; } }
    public override bool updateOnResend { get { return mIsFlush ? false : base.updateOnResend; } }

    public ITemplateInstanceSubData subData
    {
        get
        {
            return TemplateInstanceSubDataExtension.GetSubData(TemplateType, InstanceId, SubDataName);
        }
    }

    /// <summary>
    /// One-slot array reused on each read and refilled with the current subData lookup.
    /// </summary>
    private INetworkDataContainer[] mDataContainers = new INetworkDataContainer[1];
    public override INetworkDataContainer[] dataContainers
    {
        get
        {
            mDataContainers[0] = subData;
            return mDataContainers;
        }
    }

    public override void Clear()
    {
        base.Clear();

        this.TemplateType = string.Empty;
        this.InstanceId = Guid.Empty;
        this.SubDataType = string.Empty;
        this.SubDataName = string.Empty;

        this.mDataContainers[0] = null;

        mIsFlush = false;
    }

    public static void Send(ITemplateInstanceSubData subData, bool isFlush = false, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        // Set before the packet is built and reset after SendRequest returns, so the value spans
        // the whole send.
        Logger_Network.SetExceptionLogValue("SendingData", subData.debugInfo);

        var req = NetworkManager.instance.NewRequestPacket(typeof(UpdateTISubDataRequest), onResponse);
        var data = req.packetData as UpdateTISubDataRequest;
        data.mIsFlush = isFlush;
        // The template type comes from the template manager's networkBranchName, so the instance
        // must have an instanceManager here.
        data.TemplateType = subData.templateInstance.instanceManager.templateManager.networkBranchName;
        data.InstanceId = subData.templateInstance.instanceId;
        data.SubDataType = subData.GetNetworkBranchName();
        data.SubDataName = subData.subDataName;

        NetworkManager.instance.SendRequest(req);

        Logger_Network.ResetExceptionLogValue("SendingData");
    }

    public override ResponsePacket NewDummyResponse()
    {
        var response = base.NewDummyResponse();
        var req = response.request.packetData as UpdateTISubDataRequest;
        var data = response.packetData as UpdateTISubDataResponse;
        data.TemplateType = req.TemplateType;
        data.InstanceId = req.InstanceId;
        data.SubDataType = req.SubDataType;
        data.SubDataName = req.SubDataName;
        return response;
    }
    
}
}
