namespace NorneFen.Network
{
	/// <summary>ClientApi derived class for dummy client for test.</summary>
	public class ClientDummy : ClientApi
	{
		public override string clientType
		{
			get { return "Dummy"; }
		}

		/// <summary>Dummy client answers every request by itself.</summary>
		public override bool isDummy { get { return true; } }

		/// <summary>Reports the connection as established immediately.</summary>
		public override void Connect()
		{
			// No real connection exists, so success is reported at once with an empty error
			// string.
			OnConnected(string.Empty);
		}

		/// <summary>Reports the connection as closed immediately.</summary>
		public override void Disconnect()
		{
			OnDisconnected(string.Empty);
		}

		/// <summary>Creates the dummy response of the request and processes it immediately.</summary>
		/// <param name="request">request packet to send.</param>
		protected override void _SendRequest(RequestPacket request)
		{
			ResponsePacket	response;
			// The reply is built by the request's own data type and delivered synchronously,
			// inside SendRequest.
			response = request.packetData.NewDummyResponse();
			response.packetId		= request.packetId;
			// Marking the reply as the last packet tells the receiver that no further packets
			// follow for this request.
			response.isLastPacket	= true;
			OnReceive(response);
		}
	}
}
