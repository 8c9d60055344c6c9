/*
 * Builds and sends the request that deletes a template instance, and fills in a dummy reply for
 * it. Send checks that the instance has a userId or serverUserId and clears the instance's dirty
 * state. It then copies the branch name, instance id and user id into a packet taken from
 * NetworkManager. The instance can add to the finished request through OnRequestDeleteNetworkData
 * before the packet is sent. The dataContainers getter looks the instance up again from
 * TemplateType and InstanceId on every read.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// TemplateInstance.Delete

/// <summary>
/// TemplateInstance_Delete Request の PacketData
/// </summary>
[PacketData("TemplateInstance_Delete", NetworkBranch.templateInstance, NetworkType.delete)]
public class DeleteTInstanceRequest : RequestPacketData
{
    public DeleteTInstanceRequest() : base() { }

    /// <summary>
    /// Returns true for every DeleteTInstanceRequest. UpdateTISubDataRequest, by contrast, decides
    /// this per send from its flush flag.
    /// </summary>
    public override bool autoResend { get { return true; } }

    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember((byte)TemplateInstanceNetworkData.InstanceId)]
    public Guid InstanceId;
    [PacketDataMember((byte)TemplateInstanceNetworkData.UserId)]
    public Guid UserId;

    /// <summary>
    /// Single-slot array reused on every read of dataContainers, so all callers share one array
    /// holding the latest lookup.
    /// </summary>
    private INetworkDataContainer[] mDataContainers = new INetworkDataContainer[1];
    public override INetworkDataContainer[] dataContainers
    {
        get
        {
            mDataContainers[0] = TemplateInstanceExtension.GetTemplateInstance(TemplateType, InstanceId);
            return mDataContainers;
        }
    }

    public override void Clear()
    {
        base.Clear();

        this.TemplateType = string.Empty;
        this.InstanceId = Guid.Empty;
        this.UserId = Guid.Empty;
        this.mDataContainers[0] = null;
    }

    public static void Send(ITemplateInstanceBase instance, params Action<RequestPacket, ResponsePacket>[] onResponse)
    {
        // Throws when neither id is set, because UserId below must come from one of them.
        if (instance.serverUserId == Guid.Empty && instance.userId == Guid.Empty)
            throw new Exception("DeleteTInstanceRequest.Send() exception : templateInstance (" + instance.debugInfo + "), networkLoadedTime(" + instance.networkDataStatus.loadedTime + ") userId and serverUserId is empty !!!");

        if (!instance.networkDataStatus.isServerData)
            LogMon.LogWarning("DeleteTInstanceRequest.Send() warning : templateInstance (" + instance.templateName + ") is not server data!!!");

        var req = NetworkManager.instance.NewRequestPacket(typeof(DeleteTInstanceRequest), onResponse);
        var data = req.packetData as DeleteTInstanceRequest;
        // Clears the network flags and takes the instance out of the dirty set before the delete
        // is built, so it is no longer tracked as needing a save.
        if (instance.IsDirty())
        {
            instance.networkDataStatus.ClearNetworkFlags();
            instance.RemoveFromDirty();
        }
        data.TemplateType = instance.instanceManager.templateManager.networkBranchName;
        data.InstanceId = instance.instanceId;
        // The local userId wins and serverUserId is the fallback. For example, an empty userId
        // with a set serverUserId sends the server's id.
        if (instance.userId != Guid.Empty)
            data.UserId = instance.userId;
        else
            data.UserId = instance.serverUserId;
        // Runs after every field is filled, so the instance sees the finished request just before
        // it is sent.
        instance.OnRequestDeleteNetworkData(req);

        NetworkManager.instance.SendRequest(req);
    }

    /// <summary>
    /// Copies TemplateType and InstanceId into the dummy reply so that its OnPostReceive finds and
    /// removes the same instance.
    /// </summary>
    public override ResponsePacket NewDummyResponse()
    {
        var response = base.NewDummyResponse();
        var req = response.request.packetData as DeleteTInstanceRequest;
        var dt = response.packetData as DeleteTInstanceResponse; 
        dt.TemplateType = req.TemplateType;
        dt.InstanceId = req.InstanceId;
        return response;
    }

}
}
