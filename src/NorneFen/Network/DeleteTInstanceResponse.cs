/*
 * Handles the reply to a template instance delete. After the base receive step it looks the
 * instance up by TemplateType and InstanceId, treats NORECORD as success, notifies the instance,
 * and on OK removes it from its manager.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TemplateInstance.Delete

/// <summary>
/// TemplateInstance_Delete Response の PacketData
/// </summary>
[PacketData("TemplateInstance_Delete", NetworkBranch.templateInstance, NetworkType.delete)]
public class DeleteTInstanceResponse : ResponsePacketData
{
    public DeleteTInstanceResponse() : base() { }

    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember((byte)TemplateInstanceNetworkData.InstanceId)]
    public Guid InstanceId;

    public override void Clear()
    {
        base.Clear();

        this.TemplateType = string.Empty;
        this.InstanceId = Guid.Empty;
    }

    public override void OnPostReceive(ResponsePacket response)
    {
        base.OnPostReceive(response);

        var instance = TemplateGlobalManager.GetInstance(TemplateType, InstanceId);

        // NORECORD is rewritten to OK before the instance is notified. Its callbacks and the
        // removal below therefore treat a missing record as a successful delete.
        if (response.errorCode == NetworkErrorCode.NORECORD)
            response.errorCode = NetworkErrorCode.OK;

        if (instance != null)
            instance.OnReceiveDeleteNetworkData(response);

        // Removal needs an OK code, a found instance and a non-null manager; if any is missing,
        // the instance stays registered.
        if (response.errorCode == NetworkErrorCode.OK && instance != null && instance.instanceManager != null)
            instance.instanceManager.RemoveInstance(instance, true);
    }
}
}
