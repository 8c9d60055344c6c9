namespace NorneFen.Network
{
	/// <summary>
	/// Base of the data that a response packet carries. Subclasses are marked with [PacketData],
	/// their received members with [PacketDataMember], and are pooled: Clear resets every member
	/// before reuse. A type and op with no response class registered get a plain
	/// ResponsePacketData, which carries only the error.
	/// </summary>
	public class ResponsePacketData : IPacketData
	{
		/// <summary>The response packet that carries this data.</summary>
		public ResponsePacket responsePacket;

		/// <summary>Error code sent by the server; PacketHandler takes it into the packet's errorCode.</summary>
		[PacketDataMember((byte)PacketData.ErrorCode)]
		public NetworkErrorCode ErrorCode = NetworkErrorCode.OK;

		/// <summary>Error text sent by the server; the client api takes it into the packet's errorString.</summary>
		[PacketDataMember((byte)PacketData.Error)]
		public string Error = string.Empty;

		public PacketBase packet { get { return responsePacket; } }

		/// <summary>The request this response answers, null when the server sent it unasked.</summary>
		public RequestPacket requestPacket { get { return responsePacket == null ? null : responsePacket.request; } }

		public int PacketId { get { return responsePacket == null ? 0 : responsePacket.packetId; } }

		/// <summary>Network data containers that receive the response's data. None by default.</summary>
		public virtual INetworkDataContainer[] dataContainers { get { return ClientApi.EmptyContainers; } }

		public virtual void Clear()
		{
			responsePacket = null;
			ErrorCode = NetworkErrorCode.OK;
			Error = string.Empty;
		}

		/// <summary>
		/// Called when the response arrives, after its error code is taken. Each data container is
		/// told before and after; in between, on success, it is filled from the raw packet.
		/// </summary>
		public virtual void OnReceive(ResponsePacket response)
		{
			INetworkDataContainer[] containers = dataContainers;
			for (int i = 0; i < containers.Length; ++i)
			{
				if (containers[i] == null)
					continue;

				containers[i].OnPreReceive(response);
				if (response.errorCode == NetworkErrorCode.OK && response.rawPacketData != null)
				{
					string error = string.Empty;
					if (!response.rawPacketData.ParsePacket(containers[i], ref error))
					{
						response.errorCode = NetworkErrorCode.PARSING;
						response.errorString = error;
					}
				}
				containers[i].OnPostReceive(response);
			}
		}

		/// <summary>Called after OnReceive, once the response is complete.</summary>
		public virtual void OnPostReceive(ResponsePacket response)
		{
		}
	}
}
