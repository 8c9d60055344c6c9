/*
 * Handles the reply that carries a sub data's contents. It finds the sub data by template type,
 * instance id and name and exposes it through dataContainers. After the base receive step, it
 * clears the loading mark and passes a result string to the template instance through
 * OnReceiveSubData.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TInstanceSubData.Data

[PacketData("TInstanceSubData_Data", NetworkBranch.tInstanceSubData, NetworkType.data)]
public class TISubDataResponse : ResponsePacketData
{
    public TISubDataResponse() : base() { }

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
    /// One-slot array refilled with the current lookup on each read of dataContainers.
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
    }

    public override void OnPostReceive(ResponsePacket response)
    {
        base.OnPostReceive(response);

        var subData = this.subData;
        // When no sub data matches the keys, nothing is updated and the reply ends here.
        if (subData == null)
			return;

        // The response's error string is the result handed to OnReceiveSubData unless NORECORD
        // replaces it.
        var result = response.errorString;
        // An instance not yet added to its manager is only logged and taken off loading, whatever
        // the error code.
        if (!subData.templateInstance.addedToManager)
        {
            LogMon.LogError("TISubDataResponse.OnPostReceive() error : Not AddedToManager, TemplateType(" + TemplateType + "), InstanceId(" + InstanceId + "), SubDataType(" + SubDataType + "), SubDataName(" + SubDataName + ") !!!");
            subData.RemoveFromLoading();
        }
        else if (response.errorCode == NetworkErrorCode.OK)
        {
            subData.RemoveFromLoading();
        }
        else if (response.errorCode == NetworkErrorCode.NORECORD)
        {
            LogMon.LogError("TISubDataResponse.OnPostReceive() error : NORECORD, TemplateType(" + TemplateType + "), InstanceId(" + InstanceId + "), SubDataType(" + SubDataType + "), SubDataName(" + SubDataName + ") !!!");
            subData.RemoveFromLoading();
            // NORECORD passes an empty result, so the instance gets no data rather than the error
            // text.
            result = string.Empty;
        }

        // For any other error code the sub data stays marked as loading, and OnReceiveSubData
        // still runs with the error string.
        if (subData.templateInstance != null)
            subData.templateInstance.OnReceiveSubData(subData, result);
    }
}
}
