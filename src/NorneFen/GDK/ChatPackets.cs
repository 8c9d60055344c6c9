/*
 * Defines the chat request and response packet pairs for channel lookup, entering, leaving and
 * messaging. Each request's static Send asks the NetworkManager for a request packet of its own
 * type, fills in the data and sends it, with the response callbacks handed over at creation. Each
 * response class carries the same packet type and op in its PacketData attribute as its request.
 * Its OnPostReceive applies the data to the ChatManager only when the transport reports OK and a
 * ChatManager exists. NewDummyResponse builds a response from the request's own fields in place of
 * a server reply.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
	#region CHAT
	/// <summary>
	/// Channel lookup shares type 217 with enter (op 2), leave (op 3) and message (op 1); ops must
	/// stay distinct.
	/// </summary>
	[NorneFen.Network.PacketData("Chat", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Channel)]
	public class ChatChannelRequest : NorneFen.Network.RequestPacketData
	{
		/// <summary>
		/// PacketDataMember numbers tag each field within its packet data; each class numbers its
		/// own fields starting at 1.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public string ChannelType;

		public override void Clear()
		{
			// The base data is cleared first, then the fields are reset to zero and empty strings
			// rather than null.
			base.Clear();
			ChannelId = 0;
			ChannelType = string.Empty;
		}

		/// <summary>
		/// Only the id is sent; ChannelType stays at its cleared empty value.
		/// </summary>
		public static void Send(int channelId, params Action<NorneFen.Network.RequestPacket, NorneFen.Network.ResponsePacket>[] onResponse)
		{
			// The callbacks are handed over here with the packet, so nothing more is registered
			// before sending; the as-cast relies on NewRequestPacket giving packet data of the
			// requested type.
			NorneFen.Network.RequestPacket request = ManagerBase<NorneFen.Network.NetworkManager>.instance.NewRequestPacket(typeof(ChatChannelRequest), onResponse);
			ChatChannelRequest requestData = request.packetData as ChatChannelRequest;
			requestData.ChannelId = channelId;
			// Sent only after every field is filled, since the packet data is read when the
			// request goes out.
			ManagerBase<NorneFen.Network.NetworkManager>.instance.SendRequest(request);
		}

		public override NorneFen.Network.ResponsePacket NewDummyResponse()
		{
			// The base builds the response for this request; the cast expects its data to be a
			// ChaChannelResponse and would give null for any other type.
			NorneFen.Network.ResponsePacket response = base.NewDummyResponse();
			// The dummy echoes the id with empty name and type, which the response handler then
			// passes to CreateChannel.
			ChaChannelResponse responseData = response.packetData as ChaChannelResponse;
			responseData.ChannelId = ChannelId;
			responseData.ChannelName = string.Empty;
			responseData.ChannelType = string.Empty;
			return response;
		}
	}

	/// <summary>
	/// The name differs from the request's "Chat"; the type and op numbers still match the request.
	/// </summary>
	[NorneFen.Network.PacketData("Char", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Channel)]
	public class ChaChannelResponse : NorneFen.Network.ResponsePacketData
	{
		/// <summary>
		/// The response numbers ChannelName as member 2 and ChannelType as member 3, while the
		/// request numbers ChannelType as member 2.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public string ChannelName;
		[NorneFen.Network.PacketDataMember(3)]
		public string ChannelType;

		public override void Clear()
		{
			base.Clear();
			ChannelId = 0;
			ChannelName = string.Empty;
			ChannelType = string.Empty;
		}

		public override void OnPostReceive(NorneFen.Network.ResponsePacket response)
		{
			// The base handling runs before the channel is touched.
			base.OnPostReceive(response);
			// With a transport error or no ChatManager, nothing beyond the base handling happens.
			if (response.errorCode == NorneFen.Network.NetworkErrorCode.OK && ChatManager.instance)
			{
				// An existing channel of another type is reported and left unrenamed, so its name
				// is only set when the types agree.
				ChatChannel channel = ChatManager.instance.CreateChannel(ChannelType, ChannelId, ChannelName, true);
				// Compares against the type of the channel actually returned, which can differ
				// when the channel already existed.
				if (!channel.channelType.Equals(ChannelType))
				{
					LogMon.LogError(StringBuilderExtensions.Concat("ChatChannelResponse.OnPostReceive() error : Channel (", ChannelId.ToString(), "), ChannelName (", ChannelName, ") different ChannelType (", ChannelType, " != ", channel.channelType));
					return;
				}
				// Renaming happens only after the type check passes.
				channel.channelName = ChannelName;
			}
		}
	}

	[NorneFen.Network.PacketData("Chat", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Enter)]
	public class ChatEnterRequest : NorneFen.Network.RequestPacketData
	{
		/// <summary>
		/// The enter request numbers UserId as member 1 and ChannelId as member 2.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(2)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(3)]
		public string Password;
		/// <summary>
		/// Defaults to true both here and after Clear, so a pooled instance keeps the check.
		/// </summary>
		[NorneFen.Network.PacketDataMember(4)]
		public bool CheckFull = true;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			ChannelId = 0;
			Password = string.Empty;
			CheckFull = true;
		}

		/// <summary>
		/// checkFull always overwrites the default of true, so a caller must pass it explicitly.
		/// </summary>
		public static void Send(Guid userId, int channelId, string password, bool checkFull, params Action<NorneFen.Network.RequestPacket, NorneFen.Network.ResponsePacket>[] onResponse)
		{
			NorneFen.Network.RequestPacket request = ManagerBase<NorneFen.Network.NetworkManager>.instance.NewRequestPacket(typeof(ChatEnterRequest), onResponse);
			ChatEnterRequest requestData = request.packetData as ChatEnterRequest;
			requestData.UserId = userId;
			requestData.ChannelId = channelId;
			requestData.Password = password;
			requestData.CheckFull = checkFull;
			ManagerBase<NorneFen.Network.NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// The dummy always succeeds and leaves UserName empty.
		/// </summary>
		public override NorneFen.Network.ResponsePacket NewDummyResponse()
		{
			NorneFen.Network.ResponsePacket response = base.NewDummyResponse();
			ChatEnterResponse responseData = response.packetData as ChatEnterResponse;
			// Ids are copied from the request so the dummy reaches OnSuccessEnterChannel for the
			// same channel and user.
			responseData.UserId = UserId;
			responseData.ChannelId = ChannelId;
			responseData.Result = ChatEnterResult.Success;
			return response;
		}
	}

	[NorneFen.Network.PacketData("Char", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Enter)]
	public class ChatEnterResponse : NorneFen.Network.ResponsePacketData
	{
		/// <summary>
		/// Here ChannelId is member 1 and UserId is member 2, the reverse of ChatEnterRequest.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(3)]
		public string UserName;
		[NorneFen.Network.PacketDataMember(4)]
		public ChatEnterResult Result;

		/// <summary>
		/// UserName is not reset here, so a pooled instance keeps its last value until overwritten.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			ChannelId = 0;
			// Result is reset to Success, so a cleared response reads as a successful enter until
			// overwritten.
			Result = ChatEnterResult.Success;
		}

		public override void OnPostReceive(NorneFen.Network.ResponsePacket response)
		{
			base.OnPostReceive(response);
			if (response.errorCode == NorneFen.Network.NetworkErrorCode.OK && ChatManager.instance)
			{
				// Both branches need no transport error; a server refusal arrives as a non-success
				// Result.
				if (Result == ChatEnterResult.Success)
					ChatManager.instance.OnSuccessEnterChannel(ChannelId, UserId, UserName);
				else
					ChatManager.instance.OnFailureEnterChannel(ChannelId, UserId, UserName, Result);
			}
		}
	}

	[NorneFen.Network.PacketData("Chat", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Leave)]
	public class ChatLeaveRequest : NorneFen.Network.RequestPacketData
	{
		/// <summary>
		/// Unlike ChatEnterRequest, ChannelId is member 1 and UserId member 2, even though Send
		/// takes userId before channelId.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(3)]
		public string Password;
		[NorneFen.Network.PacketDataMember(4)]
		public bool CheckFull = true;

		public override void Clear()
		{
			base.Clear();
			ChannelId = 0;
			UserId = Guid.Empty;
			Password = string.Empty;
			CheckFull = true;
		}

		/// <summary>
		/// Takes the same password and checkFull parameters as ChatEnterRequest.Send and sends them
		/// in the same way.
		/// </summary>
		public static void Send(Guid userId, int channelId, string password, bool checkFull, params Action<NorneFen.Network.RequestPacket, NorneFen.Network.ResponsePacket>[] onResponse)
		{
			NorneFen.Network.RequestPacket request = ManagerBase<NorneFen.Network.NetworkManager>.instance.NewRequestPacket(typeof(ChatLeaveRequest), onResponse);
			ChatLeaveRequest requestData = request.packetData as ChatLeaveRequest;
			requestData.UserId = userId;
			requestData.ChannelId = channelId;
			requestData.Password = password;
			requestData.CheckFull = checkFull;
			ManagerBase<NorneFen.Network.NetworkManager>.instance.SendRequest(request);
		}

		public override NorneFen.Network.ResponsePacket NewDummyResponse()
		{
			// The dummy copies only the user and channel ids; UserName is not set here.
			NorneFen.Network.ResponsePacket response = base.NewDummyResponse();
			ChatLeaveResponse responseData = response.packetData as ChatLeaveResponse;
			responseData.UserId = UserId;
			responseData.ChannelId = ChannelId;
			return response;
		}
	}

	[NorneFen.Network.PacketData("Char", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Leave)]
	public class ChatLeaveResponse : NorneFen.Network.ResponsePacketData
	{
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(3)]
		public string UserName;

		/// <summary>
		/// Unlike ChatEnterResponse.Clear, this one also resets UserName.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			ChannelId = 0;
			UserId = Guid.Empty;
			UserName = string.Empty;
		}

		/// <summary>
		/// A successful leave takes the user out of the channel's members.
		/// </summary>
		public override void OnPostReceive(NorneFen.Network.ResponsePacket response)
		{
			base.OnPostReceive(response);
			// The leave response has no result field, so a transport OK alone counts as a
			// completed leave.
			if (response.errorCode == NorneFen.Network.NetworkErrorCode.OK && ChatManager.instance)
				ChatManager.instance.OnLeaveChannel(ChannelId, UserId, UserName);
		}
	}

	[NorneFen.Network.PacketData("Chat", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Message)]
	public class ChatMessageRequest : NorneFen.Network.RequestPacketData
	{
		/// <summary>
		/// The message request sends the sender's id and name along with the text, so the echoed
		/// response can show who spoke.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(3)]
		public string UserName;
		[NorneFen.Network.PacketDataMember(4)]
		public string Message;

		public override void Clear()
		{
			base.Clear();
			ChannelId = 0;
			UserId = Guid.Empty;
			UserName = string.Empty;
			Message = string.Empty;
		}

		/// <summary>
		/// userName is supplied by the caller and sent as given; it is not looked up from userId.
		/// </summary>
		public static void Send(Guid userId, string userName, int channelId, string message, params Action<NorneFen.Network.RequestPacket, NorneFen.Network.ResponsePacket>[] onResponse)
		{
			NorneFen.Network.RequestPacket request = ManagerBase<NorneFen.Network.NetworkManager>.instance.NewRequestPacket(typeof(ChatMessageRequest), onResponse);
			ChatMessageRequest requestData = request.packetData as ChatMessageRequest;
			requestData.ChannelId = channelId;
			requestData.UserId = userId;
			requestData.UserName = userName;
			requestData.Message = message;
			ManagerBase<NorneFen.Network.NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// The dummy echoes the channel, sender and text.
		/// </summary>
		public override NorneFen.Network.ResponsePacket NewDummyResponse()
		{
			NorneFen.Network.ResponsePacket response = base.NewDummyResponse();
			// The cast expects ChatMessageResponse data from the base dummy response.
			ChatMessageResponse responseData = response.packetData as ChatMessageResponse;
			responseData.ChannelId = ChannelId;
			responseData.UserId = UserId;
			responseData.UserName = UserName;
			responseData.Message = Message;
			return response;
		}
	}

	[NorneFen.Network.PacketData("Char", (byte)NorneFen.Network.BasePacketType.Chat, (byte)ChatPacketOp.Message)]
	public class ChatMessageResponse : NorneFen.Network.ResponsePacketData
	{
		/// <summary>
		/// Field numbering matches ChatMessageRequest member for member, so both sides carry the
		/// same four fields in the same order.
		/// </summary>
		[NorneFen.Network.PacketDataMember(1)]
		public int ChannelId;
		[NorneFen.Network.PacketDataMember(2)]
		public Guid UserId;
		[NorneFen.Network.PacketDataMember(3)]
		public string UserName;
		[NorneFen.Network.PacketDataMember(4)]
		public string Message;

		public override void Clear()
		{
			base.Clear();
			ChannelId = 0;
			UserId = Guid.Empty;
			UserName = string.Empty;
			Message = string.Empty;
		}

		/// <summary>
		/// Every chat message, including one pushed by the server, is handed to the chat manager on
		/// success.
		/// </summary>
		public override void OnPostReceive(NorneFen.Network.ResponsePacket response)
		{
			base.OnPostReceive(response);
			// On a transport error the message is not passed on and is lost at this level.
			if (response.errorCode == NorneFen.Network.NetworkErrorCode.OK && ChatManager.instance)
				ChatManager.instance.OnReceiveChatMessage(ChannelId, UserId, UserName, Message);
		}
	}
    #endregion // CHAT
}
