using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	/// <summary>
	/// Handles one packet type for NetworkManager: maps each packet op to its request and response
	/// data types, makes pooled request and response packets for them, and processes received
	/// responses.
	/// </summary>
	public class PacketHandler
	{
		private NetworkManager mNetworkManager;
		private byte mPacketType;
		private Dictionary<byte, Type> mRequestDataTypes = new Dictionary<byte, Type>();
		private Dictionary<byte, Type> mResponseDataTypes = new Dictionary<byte, Type>();

		public PacketHandler(NetworkManager networkManager, byte packetType)
		{
			mNetworkManager = networkManager;
			mPacketType = packetType;
		}

		public byte packetType { get { return mPacketType; } }

		/// <summary>
		/// Registers a request or response data type for the op; which one is told by its base
		/// class. Registering again replaces the type.
		/// </summary>
		public void SetPacketDataType(byte packetOp, Type packetDataType)
		{
			if (typeof(RequestPacketData).IsAssignableFrom(packetDataType))
				mRequestDataTypes[packetOp] = packetDataType;
			else if (typeof(ResponsePacketData).IsAssignableFrom(packetDataType))
				mResponseDataTypes[packetOp] = packetDataType;
			else
				LogMon.LogError("PacketHandler.SetPacketDataType() error : packetDataType (" + packetDataType + ") is neither RequestPacketData nor ResponsePacketData !!!");
		}

		/// <summary>Null when no request type is registered for the op.</summary>
		public Type GetRequestDataType(byte packetOp)
		{
			Type type;
			return mRequestDataTypes.TryGetValue(packetOp, out type) ? type : null;
		}

		/// <summary>
		/// A pooled request packet with a new packet id and the op's request data; the packet data
		/// is null when no request type is registered for the op. Null callbacks are skipped.
		/// </summary>
		public RequestPacket NewRequest(byte packetOp, params Action<RequestPacket, ResponsePacket>[] onResponses)
		{
			RequestPacket request = ObjectPoolManager.New<RequestPacket>(int.MaxValue);
			request.handler = this;
			request.packetType = mPacketType;
			request.packetOp = packetOp;
			request.packetId = mNetworkManager.newPacketId;

			Type dataType = GetRequestDataType(packetOp);
			if (dataType == null)
				LogMon.LogError("PacketHandler.NewRequest() error : no request data type for packet (" + mPacketType + ", " + packetOp + ") !!!");
			else
			{
				request.packetData = ObjectPoolManager.New(dataType, int.MaxValue) as RequestPacketData;
				request.packetData.requestPacket = request;
			}

			if (onResponses != null)
			{
				for (int i = 0; i < onResponses.Length; ++i)
				{
					if (onResponses[i] != null)
						request.delegates.Add(onResponses[i]);
				}
			}
			return request;
		}

		/// <summary>
		/// A pooled response packet with the op's response data, or a plain ResponsePacketData when
		/// no response type is registered for the op.
		/// </summary>
		public ResponsePacket NewResponse(byte packetOp)
		{
			ResponsePacket response = ObjectPoolManager.New<ResponsePacket>(int.MaxValue);
			response.handler = this;
			response.packetType = mPacketType;
			response.packetOp = packetOp;

			Type dataType;
			if (!mResponseDataTypes.TryGetValue(packetOp, out dataType))
				dataType = typeof(ResponsePacketData);
			response.packetData = ObjectPoolManager.New(dataType, int.MaxValue) as ResponsePacketData;
			response.packetData.responsePacket = response;
			return response;
		}

		/// <summary>
		/// Fills the response data from the raw packet, takes the data's error code into the
		/// packet, then calls the data's OnReceive and OnPostReceive. A raw packet that can't be
		/// read gives PARSING, an exception in the data's handlers gives HANDLER and false.
		/// </summary>
		public bool ReceiveResponse(ResponsePacket response)
		{
			ResponsePacketData packetData = response.packetData;
			if (packetData == null)
			{
				LogMon.LogError("PacketHandler.ReceiveResponse() error : response (" + response.packetType + ", " + response.packetOp + ") has no packet data !!!");
				return false;
			}

			if (response.rawPacketData != null)
			{
				string error = string.Empty;
				if (!response.rawPacketData.ParsePacket(packetData, ref error))
				{
					response.errorCode = NetworkErrorCode.PARSING;
					response.errorString = error;
				}
			}

			// A local error (timeout, disconnection) stays when the data carries none.
			if (packetData.ErrorCode != NetworkErrorCode.OK)
			{
				response.errorCode = packetData.ErrorCode;
				if (string.IsNullOrEmpty(response.errorString))
					response.errorString = packetData.Error;
			}

			try
			{
				packetData.OnReceive(response);
				packetData.OnPostReceive(response);
			}
			catch (Exception e)
			{
				LogMon.LogError("PacketHandler.ReceiveResponse() error : exception thrown in (" + packetData.GetType().Name + ") !!!");
				LogMon.LogException(e);
				response.errorCode = NetworkErrorCode.HANDLER;
				response.errorString = e.Message;
				return false;
			}
			return true;
		}
	}
}
