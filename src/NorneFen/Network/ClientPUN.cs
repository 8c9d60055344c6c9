/*
 * Connects to a Photon server through a ClientPUNPeer and carries ClientApi requests and responses
 * as Photon operations. Connect builds the server address from NetworkAddress and the protocol.
 * OnStatusChanged turns peer status changes, including optional encryption setup, into OnConnected
 * and OnDisconnected calls. Requests go out through OpCustom with the parameters of their
 * RawPacketPUN, and OnOperationResponse rebuilds a ResponsePacket from the returned parameters.
 * Update services the peer each frame. During an app pause or a scene load, a background call
 * sends only acknowledgements instead and may disconnect after a timeout, and mFallbackLock keeps
 * the two from driving the peer at the same time.
 */
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;

namespace NorneFen.Network
{
	/// <summary>ClientApi derived class for Photon-Unity-Network(PUN).</summary>
	public class ClientPUN : ClientApi, ExitGames.Client.Photon.IPhotonPeerListener
	{
		[Description("USE_PUN is added")]
		public	bool						useEncyption = false;

		public ExitGames.Client.Photon.ConnectionProtocol	protocol = ExitGames.Client.Photon.ConnectionProtocol.Tcp;

		/// <summary>
		/// Becomes true only on EncryptionEstablished and is reset on each Connect; it is passed to
		/// OpCustom so that requests are encrypted.
		/// </summary>
		public bool							usingEncryption { get; private set; }
		private ClientPUNPeer				clientPeer		= null;

		/// <summary>Client connection status</summary>
		/// <remarks>Current client stauts is used to send packet to server.</remarks>
		public enum Status
		{
			/// <summary>Client is in normal mode without connection to server.</summary>
			Disconnected,

			/// <summary>Client is in game mode with connection to server.</summary>
			Connected,

			/// <summary>Client is in game mode with connection to server with authentication okay</summary>
			Authenticated,
		}
		private ClientPUN.Status		mStatus = ClientPUN.Status.Disconnected;
		/// <summary>
		/// Guards DebugReturn, so a call made while a message is being logged returns at once
		/// instead of logging again.
		/// </summary>
		private bool					mIsProcessingError = false;

		/// <summary>Type name of current network client.</summary>
		public override string	clientType	{ get { return "PUN"; } }
		public override System.Type	rawPacketType	{ get { return typeof(RawPacketPUN); } }

		void ExitGames.Client.Photon.IPhotonPeerListener.DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
		{
			if (mIsProcessingError)
				return;
			mIsProcessingError = true;

			StringBuilder	sb	= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
			sb.Length = 0;
			switch (level)
			{
				case ExitGames.Client.Photon.DebugLevel.INFO:		LogMon.Log(sb.Append("<color=#0000ff>ClientPUN.DebugReturn() : ").Append(message).Append("</color>").ToString_GC()); break;
				case ExitGames.Client.Photon.DebugLevel.WARNING:	LogMon.Log(sb.Append("<color=#00ff00>ClientPUN.DebugReturn() : ").Append(message).Append("</color>").ToString_GC()); break;
				case ExitGames.Client.Photon.DebugLevel.ERROR:		LogMon.Log(sb.Append("<color=#ff0000>ClientPUN.DebugReturn() : ").Append(message).Append("</color>").ToString_GC()); break;
				case ExitGames.Client.Photon.DebugLevel.ALL:		break;
			}
			sb.Length = 0;
			ObjectPoolManager.Return(sb);

			mIsProcessingError = false;
		}

		void ExitGames.Client.Photon.IPhotonPeerListener.OnEvent(ExitGames.Client.Photon.EventData eventData)
		{
			// Not used
		}

		void ExitGames.Client.Photon.IPhotonPeerListener.OnOperationResponse(ExitGames.Client.Photon.OperationResponse operationResponse)
		{
			object	type;
			// A response whose parameters lack the packet type, op or id is logged and dropped.
			if (!operationResponse.Parameters.TryGetValue((byte)PacketData.PacketType, out type))
			{
				LogMon.LogError("<color=#ff0000>ClientPUN.OnPerationResponse() error</color> : can't find packetType (parameter : 255) in packet (" + operationResponse.OperationCode + ") !!!\n" + RawPacketPUN.ToJson(operationResponse.Parameters));
				return;
			}
			byte packetType = (byte)type;
			// A mismatch is only logged; the response is still built from OperationCode.
			if (packetType != operationResponse.OperationCode)
			{
				LogMon.LogError("<color=#ff0000>ClientPUN.OnPerationResponse() error</color> : packetType(" + packetType + ") is not same as operationCode(" + operationResponse.OperationCode + ") !!!\n" + RawPacketPUN.ToJson(operationResponse.Parameters));
			}

			object	opType;
			if (!operationResponse.Parameters.TryGetValue((byte)PacketData.PacketOp, out opType))
			{
				LogMon.LogError("<color=#ff0000>ClientPUN.OnPerationResponse() error</color> : can't find packetOP (parameter : 254) in packet (" + operationResponse.OperationCode + ") !!!\n" + RawPacketPUN.ToJson(operationResponse.Parameters));
				return;
			}

			object	packet;
			if (!operationResponse.Parameters.TryGetValue((byte)PacketData.PacketId, out packet))
			{
				LogMon.LogError("<color=#ff0000>ClientPUN.OnPerationResponse() error</color> : can't find packetId (parameter : 253) in packet (" + operationResponse.OperationCode + ") !!!\n" + RawPacketPUN.ToJson(operationResponse.Parameters));
				return;
			}

			// Unboxing requires the stored values to be a byte and an int; any other boxed type
			// throws here.
			byte		packetOp = (byte)opType;
			int			packetId = (int)packet;

			// No request is passed; the packetId set below is what ties the response to its
			// request.
			ResponsePacket	response = NetworkManager.instance.NewResponsePacket(operationResponse.OperationCode, packetOp, null);
			response.packetId = packetId;
			this.SetupRawPacketData(response);

			RawPacketPUN	rawPacket = response.rawPacketData as RawPacketPUN;
			// The raw packet reuses the received parameter dictionary as it is.
			rawPacket.parameters = operationResponse.Parameters;

			OnReceive(response);
		}

		void ExitGames.Client.Photon.IPhotonPeerListener.OnStatusChanged(ExitGames.Client.Photon.StatusCode statusCode)
		{
			StringBuilder	sb	= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
			sb.Length = 0;
			LogMon.Log(sb.Append("<color=#0000ff>ClientPUN.OnStatusChanged() : StatusCode(").Append(statusCode).Append(")</color>").ToString_GC());
			sb.Length = 0;
			ObjectPoolManager.Return(sb);

			switch (statusCode)
			{
				case ExitGames.Client.Photon.StatusCode.Connect:
					// With encryption requested, the connection is reported only on
					// EncryptionEstablished or EncryptionFailedToEstablish. Only a false return
					// from EstablishEncryption fails it at once.
					if (useEncyption)
					{
						if (!clientPeer.EstablishEncryption())
						{
							mStatus = Status.Disconnected;
							LogMon.LogError("ClientPUN.OnStatusChanged() error : EstablishEncryption() error !!!");
							OnConnected("FailedEncryption");
						}
					}
					else
					{
						mStatus = Status.Connected;
						OnConnected(string.Empty);
					}
					break;
				case ExitGames.Client.Photon.StatusCode.EncryptionEstablished:
					usingEncryption = true;
					mStatus = Status.Connected;
					OnConnected(string.Empty);
					break;
				case ExitGames.Client.Photon.StatusCode.EncryptionFailedToEstablish:
					mStatus = Status.Disconnected;
					OnConnected("FailedEncryption");
					break;
				case ExitGames.Client.Photon.StatusCode.Disconnect:
					mStatus = Status.Disconnected;
					OnDisconnected(string.Empty);
					break;
				// Other status codes are only logged.
				default:
					break;
			}
		}

		private string GetNameServerAddress()
		{
			string nsAddress = string.Empty;
			if (protocol == ExitGames.Client.Photon.ConnectionProtocol.WebSocket)
				nsAddress = "ws://";
			else if (protocol == ExitGames.Client.Photon.ConnectionProtocol.WebSocketSecure)
				nsAddress = "wss://";

			if (!NetworkManager.instance.networkAddress)
				return nsAddress;

			NetworkAddress.Address	addr = NetworkManager.instance.networkAddress.selectedAddress;

			return string.Format("{0}{1}:{2}", nsAddress, addr.address, addr.port);
		}

		protected virtual void Awake()
		{
			// The base OnApplicationPause pauses with backgroundTimeout when the app pauses and
			// resumes when it returns, but only if that timeout is set.
			AppManager.onChangeAppPause.Add(OnApplicationPause);
		}

		protected virtual void Start()
		{
			if (Navigation.instance)
			{
				Navigation.instance.onStartLoadScene.Add(OnStartLoadScene);
				Navigation.instance.onEndLoadScene.Add(OnEndLoadScene);
			}
		}

		protected virtual void OnDestroy()
		{
			PhotonHandler.StopFallbackSendAckThread();

			AppManager.onChangeAppPause.Remove(OnApplicationPause);
			if (Navigation.instance)
			{
				Navigation.instance.onStartLoadScene.Remove(OnStartLoadScene);
				Navigation.instance.onEndLoadScene.Remove(OnEndLoadScene);
			}
		}

		protected virtual void Update()
		{
			// Queue update first
			UpdateHandler();
		}

		protected virtual void OnStartLoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadMode)
		{
			// only inside game
			if (clientPeer == null || clientPeer.PeerState != ExitGames.Client.Photon.PeerStateValue.Connected)
				return;

			// Pause
			if (!string.IsNullOrEmpty(sceneName) && loadMode == UnityEngine.SceneManagement.LoadSceneMode.Single)
			{
				// Pausing with the default timeout of zero keeps acknowledgements flowing during
				// the load, and the fallback never disconnects.
				PauseNetwork();
			}
		}

		protected virtual void OnEndLoadScene()
		{
			// Resumes after every load, whether or not OnStartLoadScene paused.
			ResumeNetwork();
		}

		/// <summary>Connect to server.</summary>
		public override void Connect()
		{
			this.usingEncryption = false;

			// The peer is created once and reused by later connects.
			if (clientPeer == null)
				clientPeer = new ClientPUNPeer(this, protocol);

			string	addr = GetNameServerAddress();
			if (AppManager.debugMode) LogMon.Log("<color=#ffffff><b>ClientPUN.Connect() : Server (" + addr + ")</b></color>");
			// The outcome arrives later through OnStatusChanged.
			clientPeer.Connect(addr, AppManager.instance.appName);
		}

		/// <summary>Disconnect from server.</summary>
		public override void Disconnect()
		{
			if (clientPeer == null)
				return;

			clientPeer.Disconnect();
			clientPeer.Reset();
		}

		protected override void _SendRequest(RequestPacket request)
		{
			RawPacketPUN	rawPacket = request.rawPacketData as RawPacketPUN;
			// A request without a RawPacketPUN is logged and not sent.
			if (rawPacket == null)
			{
				LogMon.LogError("ClientPUN._SendRequest() error : raw packet is NULL !!!");
				return;
			}

			try
			{
				// The request is sent reliably on channel 0. An exception is logged and not
				// rethrown, so nothing here answers the request.
				clientPeer.OpCustom(request.packetType, rawPacket.parameters, true, 0, usingEncryption);
			}
			catch (System.Exception e)
			{
				LogMon.LogError("ClientPUN._SendRequest() error : exception thrown (Type : " + request.packetType + " / PacketOp : " + request.packetOp + ") !!!");
				LogMon.LogException(e);
			}
		}

		//==============================================================================

		#region Fallback Thread
		public bool	usingFallbackThread	{ get; private set; }

		protected virtual void OnApplicationQuit()
		{
			StopFallbackSendAckThread();
		}

		public override void PauseNetwork(float timeout = 0.0f)
		{
			lock (mFallbackLock)
			{
				base.PauseNetwork(timeout);

				// Read by FallbackSendAckThread; the stopwatch restarts so that the timeout counts
				// from this pause.
				mBackgroundTimeout = timeout;

				if (mBackgroundTimer == null)
					mBackgroundTimer = new Stopwatch();

				mBackgroundTimer.Reset();
				mBackgroundTimer.Start();

				StartFallbackSendAckThread();
			}
		}

		public override void ResumeNetwork()
		{
			lock (mFallbackLock)
			{
				base.ResumeNetwork();

				if (mBackgroundTimer != null)
					mBackgroundTimer.Stop();

				StopFallbackSendAckThread();
			}
		}

		private Stopwatch	mBackgroundTimer = null;
		private float		mBackgroundTimeout = 0;

		/// <summary>
		/// Id returned by StartBackgroundCalls and used to stop those calls; it is 0 after a stop.
		/// </summary>
		private byte	mFallbackId = 0;
		/// <summary>
		/// Shared by the main thread and the background call, so Service, SendAcksOnly and the
		/// pause state are never changed at the same time.
		/// </summary>
		private object	mFallbackLock = new object();

		// Called in Update()
		// Sync between mainthread and fallbackthread Awake/Sleep transition
		protected void UpdateHandler()
		{
			if (clientPeer == null)
				return;

			// While the fallback thread runs, the main thread skips Service, so only one of them
			// drives the peer.
			lock (mFallbackLock)
			{
				// stop when fallback thread is running
				if (!usingFallbackThread)
					clientPeer.Service();
			}
		}

		/// <summary>Starts a separate thread that calls SendOutgoingCommands in intervals. Useful when app is in background.</summary>
		public void StartFallbackSendAckThread()
		{
			lock (mFallbackLock)
			{
				// A second start while the thread is running is ignored, so only one background
				// call exists.
				if (this.usingFallbackThread)
					return;

				this.usingFallbackThread = true;
				this.mFallbackId = ExitGames.Client.Photon.SupportClass.StartBackgroundCalls(FallbackSendAckThread, 100, string.Empty);		// thread will call this every 100ms until method returns false
			}
		}

		/// <summary>Stops a separate thread to call SendOutgoingCommands while the app is in background.</summary>
		public void StopFallbackSendAckThread()
		{
			lock (mFallbackLock)
			{
				ExitGames.Client.Photon.SupportClass.StopBackgroundCalls(mFallbackId);
				this.usingFallbackThread = false;
				this.mFallbackId = 0;
			}
		}

		/// <summary>
		/// Runs about every 100 ms off the main thread; returning false ends the background calls,
		/// and returning true keeps them going.
		/// </summary>
		public bool FallbackSendAckThread()
		{
			lock (mFallbackLock)
			{
				if (!this.usingFallbackThread)
					return false;

				// While the peer is not connected, the call keeps running without sending
				// anything.
				if (clientPeer.PeerState != ExitGames.Client.Photon.PeerStateValue.Connected)
					return true;

				// Send acknowledgements only
				clientPeer.SendAcksOnly();

				// mBackgroundTimeout is in seconds and the stopwatch counts milliseconds. For
				// example, a timeout of 30 disconnects once more than 30000 ms have passed since
				// PauseNetwork, while a timeout of 0 never disconnects.
				if (mBackgroundTimer != null && mBackgroundTimeout > 0.001f && mBackgroundTimer.ElapsedMilliseconds > mBackgroundTimeout * 1000.0f)
				{
					mBackgroundTimer.Stop();
					mBackgroundTimer.Reset();
					clientPeer.Disconnect();
					return false;
				}

				return true;
			}
		}
		#endregion
	}
}
