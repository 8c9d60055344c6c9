/*
 * Defines the mail request and response packets: update one mail, delete one mail, and fetch the
 * new contents of a mail box. Each request's static Send checks that the owner has a non-empty
 * userId, asks NetworkManager for a new request packet of its own type with the callbacks, fills
 * the packet data from the owner and the mail, and passes it to SendRequest. NewDummyResponse
 * builds the paired response from the request's own fields, so a dummy server can answer in place
 * of a real one. Of the responses, only MailBoxCheckNewResponse overrides OnPostReceive, and it
 * loads the returned data into the owner's mail box.
 */
using System;
using System.Collections.Generic;


namespace NorneFen.Network {
////////////////////////////////////////////////////////////////////////////////////////////////////
// Request & Response Class
////////////////////////////////////////////////////////////////////////////////////////////////////

	#region Mail

	[PacketData("MailUpdateRequest", (byte)BasePacketType.Mail, (byte)BasePacketOp.Update)]
	public class MailUpdateRequest : RequestPacketData {
		/// <summary>
		/// Fields 1 to 4 name the owner (user id, network branch name, instance id) and the mail.
		/// The response uses the same numbers for the same ids, which is what lets NewDummyResponse
		/// copy them across field by field.
		/// </summary>
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		[PacketDataMember(4)]
		public Guid MailId;

		/// <summary>
		/// Created at declaration and only emptied by Clear, never replaced, so Send can write
		/// straight into it through mail.ToDict.
		/// </summary>
		[PacketDataMember(5)]
		public Dictionary<string, string> MailDatas = new Dictionary<string, string>();

		/// <summary>
		/// Update and delete requests set autoResend to true, while MailBoxCheckNewRequest keeps
		/// the base value.
		/// </summary>
		public override bool autoResend { get { return true; } }
		/// <summary>
		/// Calls base.Clear, then puts every field back to its empty value. Any field added to this
		/// class needs a matching line here.
		/// </summary>
		public override void Clear() {
			base.Clear();

			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
			MailId = Guid.Empty;
			MailDatas.Clear();
		}

		public static void Send(NorneFen.Mail.Mail mail, ITemplateInstanceBase owner, params Action<RequestPacket, ResponsePacket>[] onResponse) {
            // With an empty userId the method logs and returns before any packet is created, so
            // nothing is sent and the onResponse callbacks are never registered.
            if (owner.userId == Guid.Empty) {
                LogMon.LogError($"MailUpdateRequest.Send() error : owner ({owner}) is not valid !!!");
                return;
            }

			// The packet data is filled between NewRequestPacket and SendRequest. It is reached by
			// casting requestPacket.packetData to this class, because the packet was created for
			// this type.
			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(MailUpdateRequest), onResponse);
			var packetData = requestPacket.packetData as MailUpdateRequest;
			packetData.UserId = owner.userId;
			packetData.TemplateType = owner.GetNetworkBranchName();
			packetData.InstanceId = owner.instanceId;
			packetData.MailId = mail.mailId;
            // ToDict writes the mail's values into the packet's existing dictionary.
            mail.ToDict(packetData.MailDatas);
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// The base builds the response, which is cast to MailUpdateResponse. It echoes the four
		/// ids from this request and reports Result as true, so the dummy update always succeeds.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as MailUpdateResponse;
			packetData.UserId = UserId;
			packetData.TemplateType = TemplateType;
			packetData.InstanceId = InstanceId;
			packetData.MailId = MailId;
			packetData.Result = true;
			return responsePacket;
		}
	}

	/// <summary>
	/// Shares the Mail/Update type and op pair with MailUpdateRequest.
	/// </summary>
	[PacketData("MailUpdateResponse", (byte)BasePacketType.Mail, (byte)BasePacketOp.Update)]
	public class MailUpdateResponse : ResponsePacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		[PacketDataMember(4)]
		public Guid MailId;

		[PacketDataMember(5)]
		public bool Result;

		public override void Clear() {
			base.Clear();

			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
			MailId = Guid.Empty;
			Result = false;
		}
	}

	[PacketData("MailDeleteRequest", (byte)BasePacketType.Mail, (byte)BasePacketOp.Delete)]
	public class MailDeleteRequest : RequestPacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		[PacketDataMember(4)]
		public Guid MailId;

		public override bool autoResend { get { return true; } }
		public override void Clear() {
			base.Clear();

			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
			MailId = Guid.Empty;
		}

		/// <summary>
		/// Takes only the mail id, because a delete needs no mail contents.
		/// </summary>
		public static void Send(Guid mailId, ITemplateInstanceBase owner, params Action<RequestPacket, ResponsePacket>[] onResponse) {
            if (owner.userId == Guid.Empty) {
                LogMon.LogError($"MailDeleteRequest.Send() error : owner ({owner}) is not valid !!!");
                return;
            }

			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(MailDeleteRequest), onResponse);
			var packetData = requestPacket.packetData as MailDeleteRequest;
			packetData.UserId = owner.userId;
			packetData.TemplateType = owner.GetNetworkBranchName();
			packetData.InstanceId = owner.instanceId;
			packetData.MailId = mailId;
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// The mails the dummy server has deleted, which its mail box answers no more.
		/// </summary>
		public static readonly HashSet<Guid> dummyDeletedMailIds = new HashSet<Guid>();

		public override ResponsePacket NewDummyResponse() {
			// The id is recorded before the response is built. Adding an id that is already in the
			// set leaves the set unchanged, so deleting the same mail twice still records it once.
			dummyDeletedMailIds.Add(MailId);
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as MailDeleteResponse;
			packetData.UserId = UserId;
			packetData.TemplateType = TemplateType;
			packetData.InstanceId = InstanceId;
			packetData.MailId = MailId;
			packetData.Result = true;
			return responsePacket;
		}
	}

	[PacketData("MailDeleteResponse", (byte)BasePacketType.Mail, (byte)BasePacketOp.Delete)]
	public class MailDeleteResponse : ResponsePacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		[PacketDataMember(4)]
		public Guid MailId;

		[PacketDataMember(5)]
		public bool Result;

		public override void Clear() {
			base.Clear();

			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
			MailId = Guid.Empty;
			Result = false;
		}
	}

	[PacketData("MailBoxCheckNewRequest", (byte)BasePacketType.Mail, (byte)BasePacketOp.Info)]
	public class MailBoxCheckNewRequest : RequestPacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		/// <summary>
		/// No autoResend override, unlike the update and delete requests.
		/// </summary>
		public override void Clear() {
			base.Clear();

			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
		}

		public static void Send(ITemplateInstanceBase owner, params Action<RequestPacket, ResponsePacket>[] onResponse) {
            if (owner.userId == Guid.Empty) {
                LogMon.LogError($"MailBoxCheckNewRequest.Send() error : owner ({owner}) is not valid !!!");
                return;
            }

			var requestPacket = NetworkManager.instance.NewRequestPacket(typeof(MailBoxCheckNewRequest), onResponse);
			var packetData = requestPacket.packetData as MailBoxCheckNewRequest;
			packetData.UserId = owner.userId;
			packetData.TemplateType = owner.GetNetworkBranchName();
			packetData.InstanceId = owner.instanceId;
			NetworkManager.instance.SendRequest(requestPacket);
		}

		/// <summary>
		/// MailDatas is emptied, so the dummy server always reports a mail box with no data.
		/// </summary>
		public override ResponsePacket NewDummyResponse() {
			var responsePacket = base.NewDummyResponse();
			var packetData = responsePacket.packetData as MailBoxCheckNewResponse;
			packetData.UserId = UserId;
			packetData.TemplateType = TemplateType;
			packetData.InstanceId = InstanceId;
			packetData.MailDatas.Clear();
			return responsePacket;
		}
	}

	[PacketData("MailBoxCheckNewResponse", (byte)BasePacketType.Mail, (byte)BasePacketOp.Info)]
	public class MailBoxCheckNewResponse : ResponsePacketData {
		[PacketDataMember(1)]
		public Guid UserId;

		[PacketDataMember(2)]
		public string TemplateType;

		[PacketDataMember(3)]
		public Guid InstanceId;

		/// <summary>
		/// Values are object here, while the update request sends string values.
		/// </summary>
		[PacketDataMember(4)]
		public Dictionary<string, object> MailDatas = new Dictionary<string, object>();

		public override void Clear() {
			base.Clear();
			UserId = Guid.Empty;
			TemplateType = null;
			InstanceId = Guid.Empty;
			MailDatas.Clear();
		}

		public override void OnPostReceive(ResponsePacket response) {
			base.OnPostReceive(response);

			// Any errorCode other than OK stops processing here, and the mail box is left as it
			// was.
			if(response.errorCode != NetworkErrorCode.OK)
				return;

			// The owner is found from the TemplateType and InstanceId carried in this response. If
			// none is found, a warning is logged with the response as JSON.
			var owner = TemplateGlobalManager.GetInstance(TemplateType, InstanceId);
			if(owner == null) {
				LogMon.LogWarning($"MailBoxResponse.OnPostReceive() warning : owner not found !!!\n{this.ToJson(true)}");
				return;
			}

			// Fetches the owner's mail box, passing true as the second argument, and loads the
			// received data into it with FromDict.
			var mailBox = NorneFen.Mail.MailManager.instance.GetMailBox(owner, true);
			mailBox.FromDict(MailDatas);
		}
	}
	#endregion Mail
}
