using UnityEngine;
using System.Text;

namespace NorneFen.Network
{
	/// <summary>
	/// This class is interface class to upper logic.
	/// </summary>
	/// <remarks>
	/// This class is abstract class. Make derived class from this class for each network protocol.
	/// Abstract entry points are...<br />
	/// <see cref="ClientApi.Connect()"/> performs connecting to server.<br />
	/// <see cref="ClientApi.Disconnect()"/> performs disconnecting from server.<br />
	/// <see cref="ClientApi._SendRequest(RequestPacket)"/> gets called when user want to send packet to server.<br />
	/// To process response packet, call <see cref="ClientApi.OnReceive"/> when new packet is ready to process.<br />
	/// </remarks>
	public abstract class ClientApi : MonoBehaviour
	{
		/// <summary>Type name of current network client.</summary>
		public abstract string	clientType	{ get; }

		/// <summary>Shared empty container list used when a request is resent without updating its data.</summary>
		public static INetworkDataContainer[] EmptyContainers = new INetworkDataContainer[0];

		/////////////////////////////////////////////////////////////////////////////////////////////////////////
		#region Base

		/// <summary>Timeout passed to <see cref="PauseNetwork"/> while the application is paused. Pausing is disabled when this is zero.</summary>
		public float backgroundTimeout;

		/// <summary>Connect to server.</summary>
		public abstract void Connect();

		/// <summary>Disconnect from server.</summary>
		public abstract void Disconnect();

		/// <summary>Sends the prepared request packet with the client's protocol.</summary>
		/// <param name="request">Request to send.</param>
		protected abstract void _SendRequest(RequestPacket request);

		/// <summary>You should override raw packet data type when you want to use raw packet data. Returns null by default.</summary>
		public virtual System.Type rawPacketType	{ get { return null; } }

		/// <summary>Client is dummy version. Returns false by default.</summary>
		public virtual bool isDummy	{ get { return false; } }

		/// <summary>
		/// Makes current network connection paused.<br />
		/// </summary>
		/// <remarks>
		/// Application pause takes long tiem such as taking capture, ad. display.<br />
		/// Network connection will be paused to keep this stable during application paused if background timeout is enabled.<br />
		/// </remarks>
		public virtual void PauseNetwork(float timeout = 0)
		{
			LogMon.Log("ClientApi.PauseNetwork() : Timeout (" + timeout + ")");
		}

		/// <summary>
		/// Makes current network connection resumed.<br />
		/// </summary>
		/// <remarks>
		/// Application pause takes long tiem such as taking capture, ad. display.<br />
		/// Network connection will be paused to keep this stable during application paused if background timeout is enabled.<br />
		/// </remarks>
		public virtual void ResumeNetwork()
		{
			LogMon.Log("ClientApi.ResumeNetwork()");
		}
		#endregion

		/////////////////////////////////////////////////////////////////////////////////////////////////////////
		#region Open API
		protected virtual void OnApplicationPause(bool pause)
		{
			// Not connected yet
			if (NetworkManager.instance && !NetworkManager.instance.isConnected)
				return;

			// A timeout of 0.001 or less disables pausing entirely, so a zero background timeout
			// leaves the connection untouched on application pause and resume.
			if (backgroundTimeout > 0.001f)
			{
				// Resume is called on every unpause, even if no pause was issued, so ResumeNetwork
				// overrides must tolerate being called without a prior PauseNetwork.
				if (pause) PauseNetwork(backgroundTimeout);
				else ResumeNetwork();
			}
		}

		/// <summary>Callback called when connection successfully created or failed.</summary>
		/// <param name="error">Error string if connection is failed, empty string if connection has been established.</param>
		/// <remarks>
		/// Call this when the connection creation to server is completed in a sub-class.<br />
		/// Default implementation calls <see cref="NetworkManager.OnConnected(string)"/>.<br />
		/// </remarks>
		protected virtual void OnConnected(string error)
		{
			NetworkManager.instance.OnConnected(error);
		}

		/// <summary>Callback called when connection is disconnected.</summary>
		/// <param name="error">Error string when connection is disconnected by error.</param>
		/// <remarks>
		/// Call this when the connection is disconnected.<br />
		/// Default implementation calls <see cref="NetworkManager.OnDisconnected(string)"/>.<br />
		/// </remarks>
		protected virtual void OnDisconnected(string error)
		{
			NetworkManager.instance.OnDisconnected(error);
		}

		/// <summary>
		/// Create raw packet object if rawPacketType is implemented in a subclass. Subclass may want to alter implementation.
		/// </summary>
		/// <param name="packet">packet to create raw packet data in it.</param>
		/// <remarks>
		/// Default implementation creates raw packet data if rawPacketType is overriden in subclass.<br />
		/// </remarks>
		public virtual void SetupRawPacketData(PacketBase packet)
		{
			// Clients without a raw packet type leave rawPacketData unset, and every later raw
			// packet step checks for null.
			if (rawPacketType == null)
				return;

			// Return current raw packet to pool
			if (packet.rawPacketData != null)
				packet.ClearRawPacket();

			// Alloc new raw packet for current packet
			packet.rawPacketData = ObjectPoolManager.New(rawPacketType, int.MaxValue) as IRawPacketData;
			// The raw packet keeps a back reference to its owning packet.
			packet.rawPacketData.packet = packet;
		}


		/// <summary>Send request to server.</summary>
		/// <param name="request">Request to send.</param>
		/// <remarks>
		/// Prepares the raw packet data of the request and its data containers, logs the packet in debug mode,
		/// updates request statistics and then invokes <see cref="ClientApi._SendRequest"/>.<br />
		/// </remarks>
		/// <seealso cref="ClientApi._SendRequest"/>
		public void SendRequest(RequestPacket request)
		{
			// Handle containers
			INetworkDataContainer[] containers = request.packetData.dataContainers;
			// A resend that does not update its data skips all container processing, and the debug
			// log below then takes its plain branch.
			if (request.isResend && !request.packetData.updateOnResend)
				containers = EmptyContainers;

			// The packet time is stamped on every send, including resends.
			request.packetTime = Clock.UtcNow;

			// Prepare raw packet data
			if (!request.isResend || request.packetData.updateOnResend)
			{
				// A fresh raw packet is allocated here, so a full resend rebuilds the packet from
				// current data instead of reusing the old payload.
				SetupRawPacketData(request);

				// OnPreSend runs before the raw packet is filled and OnPostSend after, so hooks
				// may change packet data that is then serialized.
				request.packetData.OnPreSend(request);
				if (request.rawPacketData != null)
					request.rawPacketData.UpdatePacket(request.packetData, null);
				request.packetData.OnPostSend(request);

				for (int i = 0; i < containers.Length; i++)
				{
					// Null entries in the container array are skipped, not treated as errors.
					if (containers [i] == null)
						continue;

					// Pre-set status flags in network data
					containers [i].OnPreSend(request);

					// Set network saving flags in network data
					containers [i].networkDataStatus.SetSavingNetworkData(containers [i]);

					// Update raw packet
					if (request.rawPacketData != null)
						request.rawPacketData.UpdatePacket(containers [i], containers [i].networkDataStatus.networkSavingFlags);

					// Saving flags are set before UpdatePacket because UpdatePacket serializes
					// only the flagged fields of the container.
					containers [i].OnPostSend(request);
				}
			}
            // Resend without changing anything, just pre and post processing call
            else
            {
                // The existing raw packet is kept and refreshed from packetData only; containers
                // are not touched.
                request.packetData.OnPreSend(request);
                if (request.rawPacketData != null)
                    request.rawPacketData.UpdatePacket(request.packetData, null);
                request.packetData.OnPostSend(request);
            }

            // Log
            if (NetworkManager.instance.debug)
			{
				StringBuilder	sb	= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
				sb.Length = 0;

				// Only the first container is described in the log header; the other containers
				// are not listed.
				if (containers.Length > 0 && containers [0] != null)
				{
					bool isLoginUserPacket = true;
					if (containers [0].loginUser != null)
					{
						// Packets for a user other than the logged-in one are logged entirely in
						// bold so they stand out.
						if (LoginManager.instance && LoginManager.instance.selfUserId != containers [0].loginUser.userId)
						{
							isLoginUserPacket = false;
							sb.Append("<color=#0000ff><b>ClientApi.SendPacket (").Append(request.packetId).Append(") : ");
						}
						else sb.Append("<color=#0000ff>ClientApi.SendPacket (<b>").Append(request.packetId).Append("</b>) : ");

						sb.Append(containers [0].loginUser.userName).Append(" - ");
					}
					sb.Append(containers [0].GetType()).Append(" (");

					for (int i = 0 ; i < containers [0].networkDataStatus.networkSavingFlags.Count ; i++)
					{
						if (i != 0)
							sb.Append("/");
						sb.Append(containers [0].networkDataStatus.networkSavingFlags [i]);
					}
					sb.Append(")");
					
					if (!isLoginUserPacket)
						sb.Append("</b>");
				}
				else sb.Append("<color=#0000ff>ClientApi.SendPacket (<b>").Append(request.packetId).Append("</b>) : ");

				sb.Append("</color>\n");
				sb.Append(PacketDataExtension.ToJson(request.packetData, true));
				
				// The builder is cleared before it goes back to the pool so the next borrower
				// starts empty.
				LogMon.Log(sb.ToString_GC());
				sb.Length = 0;
				ObjectPoolManager.Return(sb);
			}

			// sendTime uses unscaled time so request statistics are not affected by the game time
			// scale.
			request.sendTime = Time.unscaledTime;
			NetworkManager.instance.AddRequestStats(request);

			// The protocol send runs last, after statistics are recorded, so a client that answers
			// synchronously, like the dummy, sees the request already counted.
			_SendRequest(request);
		}

		/// <summary>Create new response packet using specific packet type and packet op.</summary>
		/// <param name="responsePacketType">packet type that responsePacket represents. You shouls define packet types that server understands.</param>
		/// <param name="packetOp">packet op that responsePacket represents. You shouls define packet types that server understands.</param>
		/// <param name="request">Request packet of this response packet. If current response does not have dedicated request, set null.</param>
		/// <returns>Newly created reponse packet.</returns>
		/// <seealso cref="NetworkManager.NewResponsePacket(byte,byte,RequestPacket)"/>
		public ResponsePacket NewResponsePacket(byte responsePacketType, byte packetOp, RequestPacket request)
		{
			// The raw packet is attached here so protocol code can fill it from the received data.
			ResponsePacket response = NetworkManager.instance.NewResponsePacket(responsePacketType, packetOp, request);
			SetupRawPacketData(response);

			return response;
		}

		/// <summary>Client got response packet and process it.</summary>
		/// <param name="response">Response packet created with <see cref="NewResponsePacket"/> function.</param>
		/// <returns>Result of <see cref="NetworkManager.OnReceive"/> for this response.</returns>
		public bool OnReceive(ResponsePacket response)
		{
			// For network test
			if (NetworkManager.testErrorRate > 0.0f && UnityEngine.Random.Range(0.0f, 1.0f) <= NetworkManager.testErrorRate)
			{
				// When testErrorRate is greater than zero, replies are randomly turned into TEST
				// errors at that rate, for example 0.1 fails about one reply in ten.
				response.packetData.ErrorCode	= NetworkErrorCode.TEST;
				response.packetData.Error		= "TestError";
			}

			// Just update statistics first.
			response.receiveTime	= Time.unscaledTime;
			// errorString is copied after the test error injection so an injected error is
			// reported.
			response.errorString	= response.packetData.Error;

			// Statistics are recorded before dispatch so they are counted even if handling fails.
			NetworkManager.instance.AddReceivedStats(response);

			return NetworkManager.instance.OnReceive(response);
		}
		#endregion
	}
}
