/*
 * Sends an update for one template instance, identified by template type, instance id, template id
 * and owning user id, with the live instance supplied as the request's data container. Send
 * requires a non-empty owner id, logs mismatches between the instance's login user and its owner,
 * and records the instance's debug info as exception-log context while the packet is built and
 * sent. A flush request changes resend behaviour, and a dummy reply echoes the type and instance
 * id.
 */
using System;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("TemplateInstance_Update", (byte)BasePacketType.TemplateInstance, (byte)BasePacketOp.Update)]
	public class UpdateTInstanceRequest : RequestPacketData
	{
		[PacketDataMemberAttribute((byte)TInstancePacketNetworkData.TemplateType)]
		public string TemplateType;

		[PacketDataMemberAttribute((byte)TemplateInstanceNetworkData.InstanceId)]
		public Guid InstanceId;

		[PacketDataMemberAttribute((byte)TemplateInstanceNetworkData.TemplateId)]
		public Guid TemplateId;

		[PacketDataMemberAttribute((byte)TemplateInstanceNetworkData.UserId)]
		public Guid UserId;

		/// <summary>
		/// One-slot array reused on every read of dataContainers, which refills the slot with
		/// requestedInstance.
		/// </summary>
		INetworkDataContainer[] mDataContainers = new INetworkDataContainer[1];

		//--------------------------------------------------------------------------------
		public UpdateTInstanceRequest() { }

		//--------------------------------------------------------------------------------
		bool mIsFlush = false;

		//--------------------------------------------------------------------------------
		public override bool autoResend { get { return mIsFlush == false ? base.autoResend : true; } }
		public override bool updateOnResend { get { return mIsFlush == false ? base.updateOnResend : false; } }

		//--------------------------------------------------------------------------------
		public ITemplateInstanceBase requestedInstance
		{
			get
			{
				// The instance is returned only if its template id still equals the one sent; if
				// it now has a different template id, the result is null.
				var tInstance = TemplateGlobalManager.GetInstance(TemplateType, InstanceId);
				if (tInstance != null && tInstance.templateId == TemplateId)
					return tInstance;

				return null;
			}
		}

		//--------------------------------------------------------------------------------
		public override INetworkDataContainer[] dataContainers { get { mDataContainers[0] = requestedInstance; return mDataContainers; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			TemplateType = string.Empty;
			InstanceId = Guid.Empty;
			TemplateId = Guid.Empty;
			UserId = Guid.Empty;

			mDataContainers[0] = null;

			mIsFlush = false;
		}

		//--------------------------------------------------------------------------------
		public static void Send(ITemplateInstanceBase instance, bool isFlush = false, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			// An empty owner id throws before any packet is created, unlike the sibling requests,
			// which log and return.
			if (instance.userId == Guid.Empty)
			{
				throw new Exception("UpdateTInstanceRequest.Send() exception : UserId is null !!!");
			}

			Logger_Network.SetExceptionLogValue("SendingData", instance.debugInfo);
			// A missing or different login user only warns; it also logs an error when the owner
			// is unknown to LoginManager or has saveNetworkData false, and the send still goes
			// ahead.
			if (instance.loginUser == null || instance.loginUser.userId != instance.userId)
			{
				LogMon.LogWarning("UpdateInstanceRequest.Send() warning : instance (" + instance.debugInfo + ") has loginUser (" + (instance.loginUser == null ? "null" : instance.loginUser.userId.ToString()) + "), userId (" + instance.userId + ") !!!");
				var user = ManagerBase<LoginManager>.instance.GetUser(instance.userId);
				if(user == null || user.saveNetworkData == false)
					LogMon.LogError("UpdateInstanceRequest.Send() error : instance (" + instance.debugInfo + ") has loginUser (" + (instance.loginUser == null ? "null" : instance.loginUser.userId.ToString()) + "), userId (" + instance.userId + ") and saveNetworkData (false) !!!");
			}

			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(UpdateTInstanceRequest), onResponse);
			var request = packet.packetData as UpdateTInstanceRequest;
			{
				// The flush flag lives on the new payload, so autoResend and updateOnResend answer
				// per request.
				request.mIsFlush = isFlush;

				// The branch name comes from the instance's own manager, so no manager argument is
				// needed.
				request.TemplateType = instance.instanceManager.templateManager.networkBranchName;
				request.InstanceId = instance.instanceId;
				request.TemplateId = instance.templateId;
				request.UserId = instance.userId;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);

			// Cleared after SendRequest returns, so the debug info covers building and sending
			// this one packet.
			Logger_Network.ResetExceptionLogValue("SendingData");
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var request = response.request.packetData as UpdateTInstanceRequest;
			var data = response.packetData as UpdateTInstanceResponse;
			{
				// The request is read through response.request, and only the type and instance id
				// are copied.
				data.TemplateType = request.TemplateType;
				// Takes the instance id carried by the request itself.
				data.InstanceId = request.InstanceId;
			}
			return response;
		}
	}
}
