/*
 * Defines the paired request and response payloads for fetching one SNS friend's detail,
 * registered under the same packet name, type and operation. Send checks the user id, fills the
 * payload that NetworkManager created for the packet, and hands the packet back to it for sending.
 * NewDummyResponse builds a local reply that echoes both ids. The response reads the original user
 * id back through its linked request packet.
 */
using System;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("SNSFriendDetail", (byte)BasePacketType.SNS, (byte)BasePacketOp.Detail)]
	public class SNSFriendDetailRequest : RequestPacketData
	{
		/// <summary>
		/// The response fields use the same member indexes, 1 and 2, so echoed ids sit in matching
		/// slots.
		/// </summary>
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		[PacketDataMemberAttribute(2)]
		public Guid SnsFriend;

		//--------------------------------------------------------------------------------
		public SNSFriendDetailRequest() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			// Base state is reset first, then both ids, so a reused payload object carries no ids
			// from an earlier request.
			base.Clear();

			UserId = Guid.Empty;
			SnsFriend = Guid.Empty;
		}

		//--------------------------------------------------------------------------------
		public static void Send(Guid userId, Guid snsFriendId, Action<RequestPacket, ResponsePacket> onResponse)
		{
			// An empty user id logs an error and returns before any packet is created, so
			// onResponse is never called in that case.
			if (userId == Guid.Empty)
			{
				LogMon.LogError("SNSFriendDetailRequest.Send() error : Guid is Empty !!!");
				return;
			}

			// NetworkManager creates the payload from the type, so it is cast back here to fill
			// the fields before SendRequest.
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SNSFriendDetailRequest), onResponse);
			var request = packet.packetData as SNSFriendDetailRequest;
			{
				request.UserId = userId;
				request.SnsFriend = snsFriendId;
			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			// Lets a reply be produced without the server by copying this request's two ids into
			// the response payload.
			var response = base.NewDummyResponse();
			var data = response.packetData as SNSFriendDetailResponse;
			{
				data.UserId = UserId;
				data.SnsFriend = SnsFriend;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("SNSFriendDetail", (byte)BasePacketType.SNS, (byte)BasePacketOp.Detail)]
	public class SNSFriendDetailResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public Guid UserId;

		[PacketDataMemberAttribute(2)]
		public Guid SnsFriend;

		//--------------------------------------------------------------------------------
		public SNSFriendDetailResponse() { }

		//--------------------------------------------------------------------------------
		public Guid RequestUserId { get { return (requestPacket.packetData as SNSFriendDetailRequest).UserId; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			UserId = Guid.Empty;
			SnsFriend = Guid.Empty;
		}
	}
}
