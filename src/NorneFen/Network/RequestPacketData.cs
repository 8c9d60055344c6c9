namespace NorneFen.Network
{
	/// <summary>
	/// Base of the data that a request packet carries. Subclasses are marked with [PacketData],
	/// their sent members with [PacketDataMember], and are pooled: Clear resets every member
	/// before reuse.
	/// </summary>
	public abstract class RequestPacketData : IPacketData
	{
		/// <summary>The request packet that carries this data.</summary>
		public RequestPacket requestPacket;

		/// <summary>
		/// Seconds to wait for the response: -1 takes NetworkManager.defaultResponseTimeout when
		/// the request is made, 0 waits for ever.
		/// </summary>
		public float timeOut = -1;

		public PacketBase packet { get { return requestPacket; } }

		/// <summary>Network data containers sent along with this data. None by default.</summary>
		public virtual INetworkDataContainer[] dataContainers { get { return ClientApi.EmptyContainers; } }

		/// <summary>When true, a response with an error sends the request again. False by default.</summary>
		public virtual bool autoResend { get { return false; } }

		/// <summary>When true, the request waits until a user is logged in. True by default.</summary>
		public virtual bool needAuthentication { get { return true; } }

		/// <summary>When true, a disconnection does not fail the request; it waits for the reconnection. True by default.</summary>
		public virtual bool waitForReconnection { get { return true; } }

		/// <summary>When true, a resend rebuilds the packet from the current data. True by default.</summary>
		public virtual bool updateOnResend { get { return true; } }

		public virtual void Clear()
		{
			requestPacket = null;
			timeOut = -1;
		}

		/// <summary>Called before the raw packet is filled from this data.</summary>
		public virtual void OnPreSend(RequestPacket request)
		{
		}

		/// <summary>Called after the raw packet is filled from this data.</summary>
		public virtual void OnPostSend(RequestPacket request)
		{
		}

		/// <summary>
		/// The response that an offline client (ClientDummy, ClientTest) delivers for this request:
		/// a new response packet of the type registered for this request's type and op, linked to
		/// the request. Subclasses fill in its data.
		/// </summary>
		public virtual ResponsePacket NewDummyResponse()
		{
			return NetworkManager.instance.NewResponsePacket(requestPacket.packetType, requestPacket.packetOp, requestPacket);
		}
	}
}
