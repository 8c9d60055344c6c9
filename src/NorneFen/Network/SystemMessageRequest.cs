/*
 * Asks the server for a system message and shows any non-empty text in a popup through UIManager.
 * The request keeps a user id set by Send and needs no authentication. The response holds the text
 * and a display duration, and RequestUserId reads the id back from the linked request packet.
 */
using System;
using System.Collections.Generic;
using NorneFen.UI;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Message)]
	public class SystemMessageRequest : RequestPacketData
	{
		//--------------------------------------------------------------------------------
		public SystemMessageRequest() { }

		//--------------------------------------------------------------------------------
		public override bool needAuthentication { get { return false; } }

		//--------------------------------------------------------------------------------
		public Guid UserId;

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();
			// Resets the id so a reused payload does not keep the previous user.
			UserId = Guid.Empty;
		}

		//--------------------------------------------------------------------------------
		static Dictionary<string, object> mEmptyValues = new Dictionary<string, object>();

		//--------------------------------------------------------------------------------
		public static void Send(Guid userId, SystemOperation operation, Dictionary<string, object> operationValues, Action<RequestPacket, ResponsePacket> onResponse)
		{
			// The parameters are not sent; only the user id is kept locally on the request.
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemMessageRequest), onResponse);
			var request = packet.packetData as SystemMessageRequest;
			request.UserId = userId;
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var data = response.packetData as SystemMessageResponse;
			{
				// The dummy message is empty, which OnPostReceive treats as nothing to show.
				data.Message = string.Empty;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Message)]
	public class SystemMessageResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public string Message;

		/// <summary>
		/// Passed unchanged to AddPopupMessage as the popup's duration.
		/// </summary>
		[PacketDataMemberAttribute(2)]
		public float Duration;

		//--------------------------------------------------------------------------------
		public SystemMessageResponse() { }

		//--------------------------------------------------------------------------------
		public Guid RequestUserId { get { return (requestPacket.packetData as SystemMessageRequest).UserId; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			Message = null;
		}

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// The popup depends only on UIManager existing and the text being non-empty; the error
			// code is not checked.
			if (UIManager.instance != null && string.IsNullOrEmpty(Message) == false)
			{
				// Shown with UIManager's own system popup type.
				UIManager.instance.AddPopupMessage(UIManager.instance.systemPopupMessageType, Message, Duration);
			}
		}
	}
}
