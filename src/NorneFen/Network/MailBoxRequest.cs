/*
 * Loads the mailbox of a template instance that owns mail. Send identifies the owner by user id,
 * template branch name and instance id. The reply echoes those keys along with a dictionary of
 * mail data. OnPostReceive finds the owner again through TemplateGlobalManager, gets its mailbox
 * from MailManager and loads the dictionary into it. The request and reply use different packet
 * names but the same type and op.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;
	using NorneFen.Mail;

    [PacketDataAttribute("MailBoxRequest", (byte)BasePacketType.Mail, (byte)BasePacketOp.Data)]
    public class MailBoxRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.String TemplateType;
			[PacketDataMemberAttribute(3)]
			public System.Guid InstanceId;
		

        public MailBoxRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			TemplateType = null;
			InstanceId = System.Guid.Empty;
        }

		public static void Send(ITemplateInstanceBase owner, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			// An owner without a user id is refused before any packet is created, so no callback
			// in onResponse runs for it.
			if (owner.userId == System.Guid.Empty)
			{
				LogMon.LogError(string.Format("MailBoxRequest.Send() error : owner ({0}) is not valid !!!", owner));
				return;
			}

			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(MailBoxRequest), onResponse);
			var pd = requestPacket.packetData as MailBoxRequest;

  			pd.UserId = owner.userId;
  			// The branch name stored as TemplateType is the same key that OnPostReceive and
  			// NewDummyResponse pass to TemplateGlobalManager.GetInstance.
  			pd.TemplateType = owner.GetNetworkBranchName();
  			pd.InstanceId = owner.instanceId;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        /// <summary>
        /// The placeholder reply echoes the owner keys. The dummy keeps no mail: the box holds the
        /// owner's parcel, a system mail with the first of the owner template's default items,
        /// which comes back until it is received or deleted.
        /// </summary>
        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as MailBoxResponse;
			pd.UserId = this.UserId;
			pd.TemplateType = this.TemplateType;
			pd.InstanceId = this.InstanceId;
			// Starts with no mail; the dictionary is built only when every condition below holds.
			pd.MailDatas = null;
			var owner = TemplateGlobalManager.GetInstance(TemplateType, InstanceId) as NorneFen.GDK.Character;
			// The parcel is skipped when the cast to Character fails, when the owner has no
			// default items, when the first item is invalid, or when this InstanceId is listed in
			// MailDeleteRequest.dummyDeletedMailIds.
			if (owner && owner.defaultItems.Count > 0 && owner.defaultItems[0].isValid && !MailDeleteRequest.dummyDeletedMailIds.Contains(InstanceId))
			{
				var parcel = owner.defaultItems[0];
				// The single mail is keyed by the owner's InstanceId, which is also its MailId;
				// this is why the deletion check above tests InstanceId. Times use the round-trip
				// "o" format, and the expiry is DateTime.MaxValue.
				pd.MailDatas = new System.Collections.Generic.Dictionary<string, object> { { InstanceId.ToString(), new System.Collections.Generic.Dictionary<string, string> {
					{ "MailId", InstanceId.ToString() }, { "Title", "Mail/Parcel/Title" }, { "Message", "Mail/Parcel/Message" }, { "SenderType", "System" },
					{ "SendTime", Clock.UtcNow.ToString("o") }, { "ExpireTime", DateTime.MaxValue.ToString("o") }, { "ContentTemplateType", parcel.item.GetNetworkBranchName() },
					{ "ContentTemplateId", parcel.templateGuid.ToString() }, { "ContentCount", parcel.itemCount.ToString() } } } };
			}
            return pk;
        }
    }

    [PacketDataAttribute("MailBoxResponse", (byte)BasePacketType.Mail, (byte)BasePacketOp.Data)]
    public class MailBoxResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.String TemplateType;
			[PacketDataMemberAttribute(3)]
			public System.Guid InstanceId;
			[PacketDataMemberAttribute(4)]
			public System.Collections.Generic.Dictionary<System.String, System.Object> MailDatas;
		

        public MailBoxResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			TemplateType = null;
			InstanceId = System.Guid.Empty;
			MailDatas = null;
        }

		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// A non-OK reply leaves the local mailbox unchanged.
			if (response.errorCode != NetworkErrorCode.OK)
			{
				return;
			}

			var owner = TemplateGlobalManager.GetInstance(TemplateType, InstanceId);
			
			if (owner == null)
			{
				LogMon.LogWarning(string.Format("MailBoxResponse.OnPostReceive() warning : owner not found !!!\n{0}", this.ToJson(true)));
				return;
			}

			var mailBox = MailManager.instance.GetMailBox(owner);
			if (mailBox == null)
			{
				LogMon.LogWarning(string.Format("MailBoxResponse.OnPostReceive() warning : mailbox not found !!!\n{0}", this.ToJson(true)));
				return;
			}
			// MailDatas can be null here, as the placeholder reply sets it when there is no
			// parcel, and it is passed to FromDict as is.
			mailBox.FromDict(MailDatas);
		}
    }

}
