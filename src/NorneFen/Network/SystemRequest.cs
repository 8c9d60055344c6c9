/*
 * Sends a system operation with its parameter map for a user and receives a user id back. The
 * request needs no authentication and does not wait for reconnection. Send replaces a null
 * parameter map with a shared empty dictionary, and the dummy reply generates an id when the
 * request had none.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Data)]
	public class SystemRequest : RequestPacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		/// <summary>
		/// Member indexes need not follow field order: Operation is slot 11 while the values are
		/// slot 3.
		/// </summary>
		[PacketDataMemberAttribute(11)]
		public SystemOperation Operation;

		[PacketDataMemberAttribute(3)]
		public Dictionary<string, object> OperationValues;

		//--------------------------------------------------------------------------------
		public SystemRequest() { }

		//--------------------------------------------------------------------------------
		public override bool needAuthentication { get { return false; } }

		//--------------------------------------------------------------------------------
		public override bool waitForReconnection { get { return false; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;

			// After Clear the operation reads as ClearDatabase until Send sets it again.
			Operation = SystemOperation.ClearDatabase;

			OperationValues = null;
		}

		//--------------------------------------------------------------------------------
		static Dictionary<string, object> mEmptyValues = new Dictionary<string, object>();

		//--------------------------------------------------------------------------------
		public static void Send(Guid userId, SystemOperation operation, Dictionary<string, object> operationValues, Action<RequestPacket, ResponsePacket> onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemRequest), onResponse);
			var request = packet.packetData as SystemRequest;
			{
				// Replacing null means the values field is never sent as null.
				if (operationValues == null)
					operationValues = mEmptyValues;

				request.UserId = userId;
				request.Operation = operation;
				request.OperationValues = operationValues;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var data = response.packetData as SystemResponse;
			{
				// For example, a request with Guid.Empty gets a freshly generated id, while any
				// other id is echoed unchanged.
				data.UserId = UserId == Guid.Empty ? Guid.NewGuid() : UserId;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Data)]
	public class SystemResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		//--------------------------------------------------------------------------------
		public SystemResponse() { }

		//--------------------------------------------------------------------------------
		public Guid RequestUserId { get { return (requestPacket.packetData as SystemRequest).UserId; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;
		}
	}
}
