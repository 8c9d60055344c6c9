/*
 * Handles the reply to a template instance save. OnReceive maps NORECORD to OK before the base
 * step. OnPostReceive finds the instance by TemplateType and InstanceId, or falls back to the
 * instance held by the request. It ends the instance's saving state on the last packet and clears
 * the system logs listed in LogIds. On success it also copies userId into serverUserId.
 */
using System;

namespace NorneFen.Network
{
//-----------------------------------------------------------------------------
// templateInstance.Update

/// <summary>
/// TemplateInstance_Update Response の PacketData
/// </summary>
[PacketData("TemplateInstance_Update", NetworkBranch.templateInstance, NetworkType.update)]
public class UpdateTInstanceResponse : ResponsePacketData
{
    [PacketDataMember((byte)TInstancePacketNetworkData.TemplateType)]
    public string TemplateType;
    [PacketDataMember((byte)TInstancePacketNetworkData.LogIds)]
    public int[] LogIds;
    
    [PacketDataMember((byte)TemplateInstanceNetworkData.InstanceId)]
    public Guid InstanceId;
    [PacketDataMember((byte)TInstancePacketNetworkData.Result)]
    public TInstanceUpdateResult Result;

    public UpdateTInstanceResponse() : base() { }

    public ITemplateInstanceBase templateInstance
    {
        get
        {
            return TemplateInstanceExtension.GetTemplateInstance(TemplateType, InstanceId);
        }
    }

    /// <summary>
    /// One-slot array reused on each read, holding the instance looked up from TemplateType and
    /// InstanceId.
    /// </summary>
    private INetworkDataContainer[] mDataContainers = new INetworkDataContainer[1];
    public override INetworkDataContainer[] dataContainers
    {
        get
        {
            mDataContainers[0] = templateInstance;
            return mDataContainers;
        }
    }

    /// <summary>
    /// The instance recorded on the request, used when the reply's own keys do not resolve.
    /// </summary>
    public ITemplateInstanceBase requestedInstance
    {
        get
        {
            var request = requestPacket == null ? null : requestPacket.packetData as UpdateTInstanceRequest;
            if (request == null) return null;
            return request.requestedInstance;
        }
    }

    public override void Clear()
    {
        base.Clear();

        this.TemplateType = string.Empty;
        this.LogIds = null;

        this.InstanceId = Guid.Empty;
        this.mDataContainers[0] = null;
        this.Result = TInstanceUpdateResult.Success;
    }

    public override void OnReceive(Network.ResponsePacket response)
    {
        // Rewritten before base.OnReceive, so the rest of the handling treats a missing record as
        // a successful save.
        if (response.errorCode == NetworkErrorCode.NORECORD)
            response.errorCode = NetworkErrorCode.OK;

        base.OnReceive(response);
    }
    public override void OnPostReceive(ResponsePacket response)
    {
        base.OnPostReceive(response);

        var instance = TemplateInstanceExtension.GetTemplateInstance(this.TemplateType, this.InstanceId);
        if (response.errorCode != NetworkErrorCode.OK)
        {
            if (instance != null)
            {
                // The saving state waits for the last packet, but the listed logs are cleared for
                // every packet.
                if (response.isLastPacket)
                {
                    instance.ResetSavingNetworkData(false);
                    instance.OnSavedNetworkData(response);
                }
                instance.systemLogs.ClearLogs(LogIds);
            }
            else
            {
                // Without a matching instance, the request's instance is reset and notified on any
                // packet, because isLastPacket is not checked on this path.
                var req = requestedInstance;
                if (req != null)
                {
                    req.ResetSavingNetworkData(false);
                    req.OnSavedNetworkData(response);

                    //　インスタンスが見つからないのにＴＩＭＥＯＵＴ以外はシステムログの登録をあきらめる。
                    if (response.errorCode != NetworkErrorCode.TIMEOUT)
                    {
                        // ClearLogs gets null here instead of LogIds. An error log with the code
                        // and string is then added only when useSystemLog is set.
                        req.systemLogs.ClearLogs(null);
                        if (req.useSystemLog)
                            req.AddSystemLog(NetworkSystemLogLevel.Error, "ClearLogs", "Failed UpdateTemplateInstance Request", "ErrorCode", response.errorCode.ToString(), "ErrorString", response.errorString);
                    }
               }
            }
            return;
        }

        // An empty InstanceId on success is logged as an error, and the requested instance is used
        // so its save can still finish.
        if (instance == null && InstanceId == Guid.Empty)
        {
            instance = requestedInstance;
            LogMon.LogError("UpdateTInstanceResponse.OnPostReceive() error : InstanceId is Empty !!!");
        }

        if (instance != null)
        {
            if (response.isLastPacket)
            {
                instance.ResetSavingNetworkData(true);
                instance.OnSavedNetworkData(response);
            }
            // Records the local userId as the server's copy. DeleteTInstanceRequest.Send reads
            // serverUserId when userId is empty.
            instance.serverUserId = instance.userId;
            instance.systemLogs.ClearLogs(LogIds);
        }
    }
}
}
