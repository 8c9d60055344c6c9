/*
 * Requests the stored data of one or more template instances and feeds the reply into the matching
 * instance. Before sending, each instance is marked as loading, its network data status (if any)
 * is told a load is pending, and its id is added to a list that is then copied into the serialized
 * array. On receipt the response resolves or creates the instance from type, instance id and
 * template id and exposes it as the single data container. On OK it clears the loading mark; on
 * NORECORD it also removes the instance from its manager.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("TemplateInstance_Data", (byte)BasePacketType.TemplateInstance, (byte)BasePacketOp.Data)]
	public class TInstanceRequest : RequestPacketData
	{
		[PacketDataMemberAttribute((byte)TInstancePacketNetworkData.TemplateType)]
		public string TemplateType;

		[PacketDataMemberAttribute((byte)TInstancePacketNetworkData.InstanceIds)]
		public Guid[] InstanceIds;
		/// <summary>
		/// Working list filled by the Send methods; only InstanceIds, its array copy, carries a
		/// member attribute.
		/// </summary>
		public List<Guid> _InstanceIds = new List<Guid>();

		//--------------------------------------------------------------------------------
		public TInstanceRequest() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();
			
			TemplateType = string.Empty;
			InstanceIds = null;
			// The list object is kept and emptied so a reused payload starts with no ids.
			_InstanceIds.Clear();
		}

		//--------------------------------------------------------------------------------
		public static void SendByTInstance(ITemplateInstanceManagerBase manager, ITemplateInstanceBase instance, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(TInstanceRequest), onResponse);
			var request = packet.packetData as TInstanceRequest;
			{
				// 데이터로드 대기를 설정한다.
				if (instance.networkDataStatus != null)
				{
					instance.networkDataStatus.SetLoadNetworkData(instance);
				}
				// The loading mark set here is taken off by RemoveFromLoading in
				// TInstanceResponse.OnPostReceive.
				instance.AddToLoading();

				// 처리해줘야할 instance에 대한 로딩 여부를 설정한다.
				request._InstanceIds.Add(instance.instanceId);

				// The array is copied only after every id has been added.
				request.InstanceIds = request._InstanceIds.ToArray();
				// The response uses this branch name as TemplateType to find the instance again.
				request.TemplateType = manager.templateManager.networkBranchName;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public static void SendByTInstances(ITemplateInstanceManagerBase manager, ITemplateInstanceBase[] instances, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(TInstanceRequest), onResponse);
			var request = packet.packetData as TInstanceRequest;
			{
				// An empty instances array sends a request with an empty id array.
				for (int i = 0; i < instances.Length; i++)
				{
					// 데이터로드 대기를 설정한다.
					if (instances[i].networkDataStatus != null)
					{
						instances[i].networkDataStatus.SetLoadNetworkData(instances[i]);
					}
					instances[i].AddToLoading();

					// 처리해줘야할 instance에 대한 로딩 여부를 설정한다.
					request._InstanceIds.Add(instances[i].instanceId);
				}

				request.InstanceIds = request._InstanceIds.ToArray();
				request.TemplateType = manager.templateManager.networkBranchName;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			// The request is read through response.request rather than from this object.
			var request = response.request.packetData as TInstanceRequest;
			var data = response.packetData as TInstanceResponse;
			{
				data.TemplateType = request.TemplateType;
				// Only the first requested id is answered; a request for ids A and B gets a dummy
				// reply describing A alone, and an empty array throws IndexOutOfRangeException.
				data.InstanceId = request.InstanceIds[0];

				// TemplateId is filled only when the instance exists locally; otherwise it stays
				// Guid.Empty.
				var tInstance = TemplateInstanceExtension.GetTemplateInstance(data.TemplateType, data.InstanceId);
				if (tInstance != null)
				{
					data.TemplateId = tInstance.templateId;
				}
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("TemplateInstance_Data", (byte)BasePacketType.TemplateInstance, (byte)BasePacketOp.Data)]
	public class TInstanceResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute((byte)TInstancePacketNetworkData.TemplateType)]
		public string TemplateType;

		[PacketDataMemberAttribute((byte)TemplateInstanceNetworkData.InstanceId)]
		public Guid InstanceId;

		[PacketDataMemberAttribute((byte)TemplateInstanceNetworkData.TemplateId)]
		public Guid TemplateId;

		/// <summary>
		/// One-slot array reused by every read of dataContainers, which refills the slot each time.
		/// </summary>
		INetworkDataContainer[] mDataContainers = new INetworkDataContainer[1];

		//--------------------------------------------------------------------------------
		public TInstanceResponse() { }

		//--------------------------------------------------------------------------------
		public ITemplateInstanceBase templateInstance { get { return TemplateInstanceExtension.GetOrCreateTemplateInstance(TemplateType, InstanceId, TemplateId); } }
		/// <summary>
		/// Resolves the instance again on each read and stores it in the single slot.
		/// </summary>
		public override INetworkDataContainer[] dataContainers { get { mDataContainers[0] = templateInstance; return mDataContainers; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			TemplateType = string.Empty;
			InstanceId = Guid.Empty;
			TemplateId = Guid.Empty;

			mDataContainers[0] = null;
		}

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// Resolved once here and reused for every check below.
			var tInstance = templateInstance;
			if (tInstance == null)
				return;

			// An instance not registered with its manager is taken off loading and logged,
			// whatever the error code.
			if (tInstance.addedToManager == false)
			{
				LogMon.LogError("TInstanceResponse.OnPostReceive() error : Not AddedToManager, TemplateType(" + TemplateType + "), TemplateId(" + TemplateId + "), InstanceId(" + InstanceId + ") !!!");
				tInstance.RemoveFromLoading();
				return;
			}

			// Codes other than OK and NORECORD leave the instance marked as loading.
			if (response.errorCode == NetworkErrorCode.OK)
			{
				tInstance.RemoveFromLoading();
			}
			else if (response.errorCode == NetworkErrorCode.NORECORD)
			{
				LogMon.LogError("TInstanceResponse.OnPostReceive() error : NORECORD, TemplateInstance(" + tInstance.debugInfo + "), TemplateType(" + TemplateType + "), TemplateId(" + TemplateId + "), InstanceId(" + InstanceId + ") !!!");
				tInstance.RemoveFromLoading();
				// The true argument is passed through unchanged to RemoveInstance.
				tInstance.instanceManager.RemoveInstance(tInstance, true);
			}
		}
	}
}
