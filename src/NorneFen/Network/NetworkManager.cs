/*
 * Manages one client-server connection and an optional peer-to-peer channel, and tracks every
 * request packet from send to response. In play mode, OnPostAwake picks the ClientApi and P2PApi
 * whose type matches the configured strings. After that, connection callbacks from those APIs
 * arrive through OnConnected, OnDisconnected and their P2P counterparts. Outgoing requests go
 * through SendRequest. A request is held as waiting while the link or the login is missing, and
 * ResendAllRequests sends the held ones later. Replies come back through OnReceive, which matches
 * them to pending requests by packetId, updates stats, fires callbacks and returns finished
 * packets to the object pool. Update runs UpdateCSStatus, which disconnects a stalled link, times
 * out late requests and resends auto-resend packets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;

namespace NorneFen.Network
{

public class NetworkManager : ManagerBase<NetworkManager>, ILogger {

/// <summary>
/// Shared builder for connection log lines; it is reset to zero length before each use.
/// </summary>
protected static System.Text.StringBuilder sb = new System.Text.StringBuilder();
/// <summary>
/// Raised with the connect result; a null or empty string means success.
/// </summary>
public static EventDelegates1<string>					onConnected		= new EventDelegates1<string>();
public static EventDelegates1<string>					onDisconnected	= new EventDelegates1<string>();
/// <summary>
/// P2P connection events, keyed by the peer's user id.
/// </summary>
public static EventDelegates2<System.Guid, string>		onConnectedP2P	= new EventDelegates2<System.Guid, string>();
public static EventDelegates2<System.Guid, string>		onDisconnectedP2P	= new EventDelegates2<System.Guid, string>();
public static EventDelegates3<int, System.Guid, byte[]>	onP2PPacket		= new EventDelegates3<int, System.Guid, byte[]>();
public static float testErrorRate = 0f;
[System.NonSerialized]	public bool showAdminPending = true;
[System.NonSerialized]	public bool showAdminStats = true;
public NetworkAddress networkAddress;
/// <summary>
/// Endpoints tried in turn by ProcessPublicIp; the first reply without an error supplies the
/// address text.
/// </summary>
public string[] publicIpResponders = { @"http://licensesp.exitgames.com/echoip", @"http://licensespch.exitgames.com/echoip" };
[Localization]
public string publicIpMessage = "Message/Network/PublicIp";
[Localization]
public string publicIpMessageOK = "Message/Network/PublicIpOK";
[Localization]
public string connectingMessage = "Message/Network/Connecting";
[Localization]
public string connectedMessage = "Message/Network/Connected";
[Localization]
public string connectionErrorMessage = "Message/Network/ConnectionError";
/// <summary>
/// Chooses when OnDisconnected starts a new ConnectToServer.
/// </summary>
public AutoReconnectType autoReconnectType = AutoReconnectType.ErrorAndLoggedIn;
public List<ClientApi> apis = new List<ClientApi>();
[Client]
[SerializeField]	string		_clientType = string.Empty;
/// <summary>
/// UpdateCSStatus disconnects only when both this delay and maxWaitingRequestCount are reached; a
/// value of zero or below counts as already reached.
/// </summary>
public float maxResponseDelay = 10;
public int maxWaitingRequestCount = 20;
/// <summary>
/// Minimum seconds between two UpdateCSStatus passes.
/// </summary>
public float checkCSStatusTime = 1;
/// <summary>
/// Seconds that an auto-resend packet waits after its last send before RensendRequests sends it
/// again.
/// </summary>
public float resendRequestDelay = 3;
public LogType		_releaseSystemLogLevel = LogType.Error;
public LogType		_debugSystemLogLevel = LogType.Warning;
public List<P2PApi> p2pApis = new List<P2PApi>();
[P2P]
[SerializeField]	string		_p2pType = string.Empty;
/// <summary>
/// Replaces a request timeOut of -1 in NewRequestPacket; for example, with 10 here, a packet
/// created with -1 times out 10 seconds after it is sent.
/// </summary>
public float defaultResponseTimeout = 10;
/// <summary>
/// Pending requests keyed by packetId. mRequestPacketList holds the same objects in insertion
/// order, and AddRequest, RemoveRequest and MoveToTimeoutRequest update both together.
/// </summary>
Dictionary<int, RequestPacket> mRequestPacketDict = new Dictionary<int, RequestPacket>();
/// <summary>
/// One handler per packetType; each handler maps packetOp values to data types.
/// </summary>
Dictionary<byte, PacketHandler> mPacketHandlerDict = new Dictionary<byte, PacketHandler>();
List<RequestPacket> mRequestPacketList = new List<RequestPacket>();
/// <summary>
/// Requests that failed with autoResend set, waiting for RensendRequests.
/// </summary>
List<RequestPacket> mResendRequestPacketList = new List<RequestPacket>();
/// <summary>
/// Scratch buffer for ResendAllRequests, filled and cleared within one call.
/// </summary>
List<RequestPacket> mTempPacketList = new List<RequestPacket>();
/// <summary>
/// Requests moved here after timing out, so a late response can still find them through GetRequest.
/// </summary>
Dictionary<int, RequestPacket> mTimeoutRequestPacketDict = new Dictionary<int, RequestPacket>();
List<RequestPacket> mTimeoutRequestPacketList = new List<RequestPacket>();
/// <summary>
/// Scratch snapshot reused by UpdateCSStatus, TraverseRequest, InvokeRequests and ClearRequests, so
/// each pass does not allocate.
/// </summary>
List<RequestPacket> mTempRequestList = new List<RequestPacket>();
List<ResponsePacket> mResponsePacketList = new List<ResponsePacket>();
/// <summary>
/// Stats keyed by PacketUID. The list holds the same objects so DrawAdminStats can sort them.
/// </summary>
Dictionary<int, PacketStats> mPacketStatsDict = new Dictionary<int, PacketStats>();
List<PacketStats> mPacketStatsList = new List<PacketStats>();
ClientApi mApi;
P2PApi mP2PApi;
/// <summary>
/// Last issued packet id; newPacketId pre-increments it, so the first id is 1 and ids of 0 or below
/// mean "no request" in OnReceive.
/// </summary>
int mPacketCount = 0;
[NonSerialized] bool mPacketRegistered = false;
bool mIsConnecting = false;
bool mIsDisonnecting = false;
bool mIsConnected = false;
/// <summary>
/// Set only by a send made when no send is outstanding since the last receive, so it marks the
/// start of the current unanswered stretch.
/// </summary>
float mLastCSPacketSent = 0;
float mLastCSPacketReceived = 0;
float mLastProcessCSStatus = 0;
RequestPacket mOpenedWaitingPacket = null;

/// <summary>
/// Per packetType/packetOp counters: requests sent, responses received, and the count, maximum and
/// running mean of response times measured on final response packets.
/// </summary>
public class PacketStats
{
	public Type						requestType;
	public byte						packetType;
	public byte						packetOp;
	public int						requested = 0;
	public int						received = 0;
	public int						responseCount = 0;
	public float					maxResponseTime = 0;
	public float					avrResponseTime = 0;
	public int						packetUID			{ get { return NetworkManager.PacketUID(packetType, packetOp); } }
}

/// <summary>
/// None never reconnects; Always reconnects after every disconnect; Error only when the disconnect
/// carries an error string; ErrorAndLoggedIn also needs at least one logged-in user.
/// </summary>
public enum AutoReconnectType
{
	None = 0,
	Always = 1,
	Error = 2,
	ErrorAndLoggedIn = 3,
}

public bool			testIgnorePacket = false;

[EditorButton("RefreshClientApis")]
public bool				refreshClientApis = false;

[EditorButton("RefreshP2PApis")]
public bool				refreshP2PApis = false;

public override bool				hasAdminContent				{ get { return true; } }

/// <summary>
/// Reports true when no client API is selected.
/// </summary>
[DataObservable]
public bool				isDummy						{ get { return api ? api.isDummy : true; } }
public string			publicIpAddress				{ get; set; }

/// <summary>
/// Registers packet types even outside play mode. In play mode, each API entry is enabled only when
/// its type matches, and the last match becomes the active one; null entries are skipped.
/// </summary>
public override void OnPostAwake()
{
	base.OnPostAwake();
	RegisterPackets();
	if (Application.isPlaying)
	{
		for (int i = 0; i < apis.Count; ++i)
		{
			if (apis[i] == null)
				continue;
			if (apis[i].clientType == clientType)
			{
				mApi = apis[i];
				apis[i].enabled = true;
			}
			else
				apis[i].enabled = false;
		}
		for (int i = 0; i < p2pApis.Count; ++i)
		{
			if (p2pApis[i] == null)
				continue;
			if (p2pApis[i].p2pType == p2pType)
			{
				mP2PApi = p2pApis[i];
				p2pApis[i].enabled = true;
			}
			else
				p2pApis[i].enabled = false;
		}
	}
}

protected virtual void Start()
{
}

/// <summary>
/// Drives the connection watchdog, timeouts and resends once per frame.
/// </summary>
protected virtual void Update() {
	UpdateCSStatus();
}

/// <summary>
/// Each pair of buttons toggles its flag, and only the button for the current state is drawn.
/// </summary>
public override void OnDrawAdminHeader()
{
	base.OnDrawAdminHeader();
	UnityGUI.BeginHorizontal();
		if (showAdminPending && UnityGUI.Button("Hide Pending Packets"))
			showAdminPending = false;
		else if (!showAdminPending && UnityGUI.Button("Show Pending Packets"))
			showAdminPending = true;
		if (showAdminStats && UnityGUI.Button("Hide Packet Stats"))
			showAdminStats = false;
		else if (!showAdminStats && UnityGUI.Button("Show Packet Stats"))
			showAdminStats = true;
	UnityGUI.EndHorizontal();
}

public override void OnDrawAdmin()
{
	base.OnDrawAdmin();
	// testing
	if (UnityGUI.Button("ClearRequests")) {
		ClearRequests();
	}
	testErrorRate = UnityGUI.FloatField("Test Error Rate", testErrorRate);
	if (showAdminPending)
	{
		UnityGUI.Label("Resend Request Count", mResendRequestPacketList.Count.ToString());
		UnityGUI.Label("Waiting Request Count", waitingRequestCount.ToString());
		UnityGUI.Label("------------", string.Empty);
		DrawAdminWaitingReuqests();
		UnityGUI.Label("------------", string.Empty);
		// Shows dirty and loading network data counts as "dirty/loading", followed by the
		// dirty-data report.
		UnityGUI.Label("NetworkData Count (Dirty/Loading)", NetworkDataContainerExtension.CountDirtyNetworkData().ToString() + "/" + NetworkDataContainerExtension.CountLoadingNetworkData().ToString());
		UnityGUI.Text(NetworkDataContainerExtension.ReportDirtyNetworkData());
	}
	if (showAdminStats)
	{
		DrawAdminStats();
	}
}

/// <summary>
/// Flushes network data after the base restart step and before disconnecting, so pending writes are
/// attempted while the link is still up.
/// </summary>
public override IEnumerator _ProcessRestart_Serialize()
{
	yield return base._ProcessRestart_Serialize();
	yield return NetworkDataContainerExtension.ProcessFlushNetworkData(5);
	DisconnectFromServer();
}

/// <summary>
/// Clears publicIpAddress first, so an empty value after the coroutine ends means no responder
/// answered.
/// </summary>
public virtual IEnumerator ProcessPublicIp(float timeout = 5, bool reset = true)
{
	if (debug)
		LogMon.Log("NetworkManager.ProcessPublicIp()");
	float starTime = Time.unscaledTime;
	publicIpAddress = string.Empty;
	if (!string.IsNullOrEmpty(publicIpMessage) && DataProxy.instance != null)
		DataProxy.instance.AddLoadingLog(publicIpMessage);
	// Cycles through the responders until one succeeds. The timeout is checked only after a failed
	// request, so with a timeout of 5, a first failure at 2 seconds tries the next responder, and
	// a second failure at 6 seconds ends with no address.
	while (true)
	{
		for (int i = 0; i < publicIpResponders.Length; ++i)
		{
			using (WWW www = new WWW(publicIpResponders[i]))
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					publicIpAddress = www.text;
					if (!string.IsNullOrEmpty(publicIpMessageOK) && DataProxy.instance != null)
						DataProxy.instance.AddLoadingLog(publicIpMessageOK, false);
					// stop
					yield break;
				}
				else if (Time.unscaledTime - starTime >= timeout)
				{
					// error, stop
					yield break;
				}
			}
		}
	}
}

// client api
public ClientApi			api							{ get { return mApi; } }
public string				clientType
{
	get { return _clientType; }
	// Switches the active API only when the stored type changes: the old API is disabled, the
	// first match is enabled, and both connection flags are cleared without calling Disconnect.
	// When nothing matches, api becomes null.
	set
	{
		ClientApi oldClient = api;
		if (!this.CheckUpdateData(null, ref _clientType, value))
			return;
		mApi = null;
		for (int i = 0; i < apis.Count; ++i)
		{
			if (apis[i].clientType == value)
			{
				mApi = apis[i];
				break;
			}
		}
		if (oldClient)
			oldClient.enabled = false;
		if (api)
			api.enabled = true;
		isConnected = false;
		isConnecting = false;
	}
}

[DataObservable]
public bool					isConnecting
{
	get { return mIsConnecting; }
	private set
	{
		this.CheckUpdateData("isConnecting", ref mIsConnecting, value);
		// The connecting message is logged whenever the setter is called with true, including when
		// the flag was already set.
		if (isConnecting && !string.IsNullOrEmpty(connectingMessage) && DataProxy.instance != null)
			DataProxy.instance.AddLoadingLog(connectingMessage);
	}
}
[DataObservable]
public bool					isDisonnecting
{
	get { return mIsDisonnecting; }
	private set { this.CheckUpdateData("isDisonnecting", ref mIsDisonnecting, value); }
}
[DataObservable]
public bool					isConnected
{
	get { return mIsConnected; }
	private set
	{
		this.CheckUpdateData("isConnected", ref mIsConnected, value);
		if (isConnected && !string.IsNullOrEmpty(connectedMessage) && DataProxy.instance != null)
			DataProxy.instance.AddLoadingLog(connectedMessage, false);
	}
}
/// <summary>
/// Zero until the first send; after that it is the seconds since mLastCSPacketSent. It is not reset
/// when a response arrives.
/// </summary>
public float				responseDelay				{ get { return mLastCSPacketSent == 0 ? 0 : Time.unscaledTime - mLastCSPacketSent; } }

/// <summary>
/// Rebuilds the list from children, inactive ones included, but keeps only components that are
/// currently enabled.
/// </summary>
public void RefreshClientApis()
{
	apis.Clear();
	ClientApi[] temp = GetComponentsInChildren<ClientApi>(true);
	foreach (ClientApi api in temp)
	{
		if (api.enabled)
		{
			apis.Add(api);
		}
	}
}

/// <summary>
/// Returns null when there is no instance or no address set.
/// </summary>
public static List<string> GetServerAddressList()
{
	if (instance == null || instance.networkAddress == null)
		return null;
	return instance.networkAddress.GetAddressNames();
}

/// <summary>
/// Does nothing without a selected API. isConnecting is set before Connect so the flag is in place
/// before OnConnected can clear it.
/// </summary>
public void ConnectToServer()
{
	if (debug)
		LogMon.Log("<color=#0000ff>NetworkManager.ConnectToServer</color>\n");
	if (api)
	{
		isConnecting = true;
		api.Connect();
	}
}

/// <summary>
/// With a positive delay the call is deferred to a coroutine. error=true leaves isDisonnecting
/// false, so OnDisconnected treats the drop as unplanned.
/// </summary>
public void DisconnectFromServer(bool error = false, float delay = 0)
{
	if (delay > 0)
	{
		StartCoroutine(ProcessDisconnectFromServer(error, delay));
		return;
	}
	if (api)
	{
		if (!error)
			isDisonnecting = true;
		api.Disconnect();
	}
}

IEnumerator ProcessDisconnectFromServer(bool error, float delay)
{
	yield return new WaitForSeconds(delay);
	DisconnectFromServer(error);
}

public void OnConnected(string error)
{
	// An empty error means success. Receive time is reset to now, so the first send afterwards
	// starts a fresh responseDelay measurement.
	sb.Length = 0;
	LogMon.Log(sb.Append("<color=#0000ff>NetworkManager.OnConnected() : connection (").Append(error == null ? string.Empty : error).Append(")</color>").ToString_GC());
	isConnecting = false;
	if (string.IsNullOrEmpty(error))
	{
		isConnected = true;
		mLastCSPacketReceived = Time.unscaledTime;
	}
	onConnected.Invoke(error);
}

public void OnDisconnected(string error)
{
	// A planned disconnect keeps its empty error. For example, with autoReconnectType Error,
	// DisconnectFromServer() gives an empty error and no reconnect, while
	// DisconnectFromServer(true) or a dropped link gives "ConnectionLost" and reconnects.
	if (string.IsNullOrEmpty(error) && !isDisonnecting)
		error = "ConnectionLost";
	// Captured before the flags reset: pending requests are failed and onDisconnected is raised
	// only if a connection had been established, not after a failed connect attempt.
	bool invokeRequests = isConnected;

	isConnecting = false;
	isDisonnecting = false;
	isConnected = false;

	sb.Length = 0;
	LogMon.Log(sb.Append("<color=#0000ff>NetworkManager.OnDisconnected() : disconnection (").Append(error == null ? string.Empty : error).Append(")</color>").ToString_GC());

	if (invokeRequests)
	{
		InvokeRequests(NetworkErrorCode.DISCONNECTED, "Disconnected From Server");
		onDisconnected.Invoke(error);
	}

	// While quitting or restarting, all requests go back to the pool and no reconnect is tried.
	if (AppManager.isQuitting || AppManager.isRestarting)
		ClearRequests();
	else switch(autoReconnectType)
	{
	case AutoReconnectType.Always:		ConnectToServer();		break;
	case AutoReconnectType.Error:		if (!string.IsNullOrEmpty(error))	ConnectToServer();		break;
	case AutoReconnectType.ErrorAndLoggedIn:	if (!string.IsNullOrEmpty(error) && LoginManager.instance && LoginManager.instance.loginUserCount > 0)	ConnectToServer();	break;
	}
}

/// <summary>
/// Runs only while connected, in the Normal app status, and at most once per checkCSStatusTime
/// seconds.
/// </summary>
protected virtual void UpdateCSStatus()
{
	if (!isConnected)
		return;
	if (AppManager.instance && AppManager.instance.appStatus != AppManager.Status.Normal)
		return;
	if (mLastProcessCSStatus + checkCSStatusTime > Time.unscaledTime)
		return;
	mLastProcessCSStatus = Time.unscaledTime;
	// Both limits must be hit. With 20 and 10, for example, 25 waiting requests and a 12-second
	// delay disconnect, but 25 requests with a 5-second delay do not.
	if ((maxWaitingRequestCount <= 0 || waitingRequestCount >= maxWaitingRequestCount)
		&& (maxResponseDelay <= 0 || responseDelay >= maxResponseDelay))
	{
		// disconnect
		LogMon.Log("<color=#ff0000><b>NetworkManager.UpdateCSStatus() error : WaitingRequest (" + waitingRequestCount + "), ResponseDelay (" + responseDelay + "), Disconnect from server !!!</b></color>");
		DisconnectFromServer(true);
		return;
	}
	// Iterates over a copy so callbacks that remove or move requests do not disturb the loop.
	mTempRequestList.Clear();
	for (int i = 0; i < mRequestPacketList.Count; ++i)
		mTempRequestList.Add(mRequestPacketList[i]);
	for (int i = 0; i < mTempRequestList.Count; ++i)
	{
		RequestPacket request = mTempRequestList[i];
		// A timeOut of 0 means no timeout. Requests held for connection or login are not timed
		// while they wait.
		if (request.packetData.timeOut == 0 || request.isWaiting)
			continue;

		if (request.sendTime + request.packetData.timeOut <= Time.unscaledTime)
			request.InvokeDelegates(api, NetworkErrorCode.TIMEOUT, "Timeout");
	}

	mTempRequestList.Clear();
	// Sends due auto-resend packets after timeouts are handled.
	RensendRequests();
}

/// <summary>
/// Requests are dropped without callback while quitting or restarting. Without an API they fail
/// with NOAPI. Without a connection, or without a login when authentication is needed, they are
/// stored as waiting for ResendAllRequests.
/// </summary>
public void SendRequest(RequestPacket packet)
{
	packet.isWaiting = false;
	if (AppManager.isQuitting || AppManager.isRestarting)
		return;
	if (api == null)
	{
		packet.InvokeDelegates(null, NetworkErrorCode.NOAPI, "NetworkManager is not ready");
		return;
	}
	if (!isConnected)
	{
		packet.isWaiting = true;
		AddRequest(packet);
		return;
	}
	if (packet.packetData.needAuthentication && LoginManager.instance && !LoginManager.instance.isLoggedIn)
	{
		packet.isWaiting = true;
		AddRequest(packet);
		return;
	}

	// Starts a new delay measurement only when no earlier send is still unanswered.
	if (mLastCSPacketSent <= mLastCSPacketReceived)
		mLastCSPacketSent = UnityEngine.Time.unscaledTime;

	try
	{
		// Tags exception logs with the outgoing packet's JSON for the duration of the send; the
		// tag is reset on both the success and failure paths.
		Logger_Network.SetExceptionLogValue("SendingPacket", packet.packetData.ToJson());

		// Registered before sending so a response that arrives immediately can already find its
		// request.
		AddRequest(packet);
		api.SendRequest(packet);
		Logger_Network.ResetExceptionLogValue("SendingPacket");
	}
	catch (Exception ex)
	{
		LogMon.LogError("NetworkManager.SendRequest() error : exception thrown when sending packet (" + GetRequestType(packet.packetType, packet.packetOp).Name + ")");
		LogMon.LogException(ex);

		Logger_Network.ResetExceptionLogValue("SendingPacket");
	}
}

/// <summary>
/// Collects first and sends afterwards because SendRequest changes mRequestPacketList.
/// </summary>
public void ResendAllRequests()
{
	if (debug)
		LogMon.Log("<color=#0000ff>NetworkManager.ResendAllRequests() : packet count (" + mRequestPacketList.Count + ")</color>");
	mTempPacketList.Clear();
	for (int i = 0; i < mRequestPacketList.Count; ++i)
	{
		RequestPacket packet = mRequestPacketList[i];
		if (packet.isP2P || !packet.isWaiting)
			continue;
		if (!LoginManager.instance.isLoggedIn && packet.packetData.needAuthentication)
			continue;
		mTempPacketList.Add(packet);
	}
	for (int i = 0; i < mTempPacketList.Count; ++i)
	{
		RequestPacket packet = mTempPacketList[i];
		// Removed without pooling, so SendRequest can add it again; Dictionary.Add would throw on
		// the same packetId.
		RemoveRequest(packet.packetId, false);
		SendRequest(packet);
	}
	mTempPacketList.Clear();
}

/// <summary>
/// Walks the queue in order; RemoveAt(i--) keeps the index on the next entry after a removal.
/// </summary>
public void RensendRequests()
{
	for (int i = 0; i < mResendRequestPacketList.Count; ++i)
	{
		RequestPacket packet = mResendRequestPacketList[i];
		if (!packet.isResend || packet.isP2P)
		{
			LogMon.LogError("NetworkManager.ResendRequest() error : RequestPacket (" + packet.GetType().Name + ") is invalid status (" + (!packet.isResend ? "-NotResend-" : string.Empty) + (packet.isP2P ? "-P2P-" : string.Empty) + ") !!!");
			mResendRequestPacketList.RemoveAt(i--);
			continue;
		}

		// Stops at the first packet still inside its delay, so later entries are not checked in
		// this pass.
		if (packet.sendTime + resendRequestDelay > Time.unscaledTime)
			break;
		// Packets that need a login stay queued until the user is logged in.
		if (LoginManager.instance && !LoginManager.instance.isLoggedIn && packet.packetData.needAuthentication)
			continue;
		mResendRequestPacketList.RemoveAt(i--);
		SendRequest(packet);
	}
}

/// <summary>
/// Handles a server response: links it to its request, updates stats, runs the handler and
/// callbacks, then either queues the request for resend or releases it. The response is pooled at
/// the end, so callers must not keep it.
/// </summary>
public bool OnReceive(ResponsePacket response)
{
	// Timeout responses do not count as server traffic for the stall check.
	if (response.errorCode != NetworkErrorCode.TIMEOUT)
		mLastCSPacketReceived = UnityEngine.Time.unscaledTime;

	if (response.packetId > 0)
	{
		// 여기서 request 를 참조하지 않으면 request 를 GC로 날려버리는 경우가 발생함.
		response.request = GetRequest(response.packetId);
		AddResponseStats(response);
	}
	bool result = response.handler.ReceiveResponse(response);
	response.InvokeDelegates();

	// Request 를 받고 나서는 response 자체를 GC로 날려버릴 함정이 있음!!!
	// 왜냐면 받은 객체들이 모두 캐싱해서 사용하기 때문에.
	if (response.isLastPacket)
	{
		// A failed final response with autoResend set keeps its request: it is detached from the
		// response, removed from the pending tables without pooling, and queued for
		// RensendRequests after resendRequestDelay.
		if (response.errorCode != NetworkErrorCode.OK && response.request != null && response.request.packetData.autoResend)
		{
			RequestPacket temp = response.request;
			response.request = null;
			if (response.packetId > 0)
				RemoveRequest(response.packetId, false);
			if (debug)
				LogMon.Log("<color=#0000ff>NetworkManager.OnReceive() : autoResend Packet</color>\n" + temp.packetData.ToJson());
			temp.isResend = true;
			temp.isResponsed = false;
			mResendRequestPacketList.Add(temp);
		}
		else if (response.packetId > 0)
			RemoveRequest(response.packetId, true);
	}
	response.Clear();
	ObjectPoolManager.Return(response);
	return result;
}

#region ILogManager
/// <summary>
/// Without an instance the level is Error; otherwise debug mode chooses between the debug and
/// release settings.
/// </summary>
public static LogType systemLogLevel
{
	get { return instance == null ? LogType.Error : AppManager.debugMode ? instance._debugSystemLogLevel : instance._releaseSystemLogLevel; }
}
/// <summary>
/// Log entries are forwarded only while connected.
/// </summary>
bool ILogger._loggerEnabled { get { return isConnected; } }
void ILogger._Log(LogType logType, string condition, string stackTrace)
{
	// Forwards entries whose LogType value is at or above the configured level's value in the
	// enum's numeric order.
	if (systemLogLevel <= logType)
		SystemLogRequest.Send(LoginManager.instance ? LoginManager.instance.selfUserId : Guid.Empty, NetworkSystemLog.FromLogType(logType), condition, stackTrace);
}
protected virtual void AddSystemLogger()
{
	LogManager.AddLogger(this);
}
#endregion

#region P2P
public P2PApi			p2pApi						{ get { return mP2PApi; } }
public string			p2pType
{
	get { return _p2pType; }
	// Same switch as clientType, but connection state is not touched because peers are tracked per
	// user by the P2P API.
	set
	{
		P2PApi oldP2P = p2pApi;
		if (!this.CheckUpdateData(null, ref _p2pType, value))
			return;
		mP2PApi = null;
		for (int i = 0; i < p2pApis.Count; ++i)
		{
			if (p2pApis[i].p2pType == value)
			{
				mP2PApi = p2pApis[i];
				break;
			}
		}
		if (oldP2P)
			oldP2P.enabled = false;
		if (p2pApi)
			p2pApi.enabled = true;
	}
}

/// <summary>
/// Unlike RefreshClientApis, this keeps disabled components as well.
/// </summary>
public void RefreshP2PApis()
{
	p2pApis = new List<P2PApi>(GetComponentsInChildren<P2PApi>(true));
}

public void ConnectToPeer(Guid userId)
{
	if (debug)
		LogMon.Log("<color=#0000ff>NetworkManager.ConnectToPeer(" + userId.ToString() + ")</color>\n");
	if (p2pApi)
		p2pApi.Connect(userId);
}

public void DisconnectPeer(Guid userId)
{
	if (p2pApi)
		p2pApi.Disconnect(userId);
}

public void OnConnectedP2P(Guid userId, string error)
{
	sb.Length = 0;
	LogMon.Log(sb.Append("<color=#0000ff>NetworkManager.OnConnectedP2P(" + userId.ToString() + ") : connection (").Append(error == null ? string.Empty : error).Append(")</color>").ToString_GC());
	onConnectedP2P.Invoke(userId, error);
}

public void OnDisconnectedP2P(Guid userId, string error)
{
	sb.Length = 0;
	LogMon.Log(sb.Append("<color=#0000ff>NetworkManager.OnDisconnectedP2P(" + userId.ToString() + ") : disconnection (").Append(error == null ? string.Empty : error).Append(")</color>").ToString_GC());
	onDisconnectedP2P.Invoke(userId, error);
}

/// <summary>
/// P2P requests are never held as waiting; they are registered and sent at once. A send exception
/// is only logged.
/// </summary>
public void SendRequestP2P(Guid userId, RequestPacket packet)
{
	if (AppManager.isQuitting || AppManager.isRestarting)
		return;
	if (p2pApi == null)
	{
		packet.InvokeDelegates(null, NetworkErrorCode.NOAPI, "NetworkManager is not ready");
		return;
	}
	try
	{
		AddRequest(packet);
		p2pApi.SendRequest(userId, packet);
	}
	catch (Exception ex)
	{
		LogMon.LogError(ex.ToString());
	}
}

/// <summary>
/// Same matching as OnReceive, but without stats, resend handling or receive-time updates.
/// </summary>
public bool OnReceiveP2P(Guid userId, ResponsePacket response)
{
	if (response.packetId > 0)
		response.request = GetRequest(response.packetId);
	bool result = response.handler.ReceiveResponse(response);
	response.InvokeDelegates();
	if (response.isLastPacket)
		RemoveRequest(response.packetId, true);
	// GC 때문에 재사용하지 않음
	return result;
}

public bool IsConnected(Guid userId)
{
	if (p2pApi)
		return p2pApi.IsConnected(userId);
	return false;
}

/// <summary>
/// Passes user data changes to the active P2P API; it does nothing when none is selected.
/// </summary>
public void OnUpdateUserData(string type, object p2pId, Guid userId, bool isAdd)
{
	if (p2pApi)
		p2pApi.OnUpdateUserData(type, p2pId, userId, isAdd);
}
#endregion

#region RequestPacket
public int						packetCount					{ get { return mPacketCount; } }
public int						newPacketId					{ get { return ++mPacketCount; } }
/// <summary>
/// Counts only active requests, not timed-out ones, and logs an error if the dictionary and list
/// have drifted apart.
/// </summary>
public int						waitingRequestCount
{
	get
	{
		if (mRequestPacketList.Count != mRequestPacketDict.Count)
			LogMon.LogError("NetworkManager.get_waitingRequestCount error : dict, list has different count !!!");
		return mRequestPacketDict.Count;
	}
}

/// <summary>
/// Registers each built-in request and response type under its packetType/packetOp.
/// mPacketRegistered is set once the whole list has been processed.
/// </summary>
protected virtual void RegisterPackets()
{
	RegisterPacket(typeof(SystemRequest));
	RegisterPacket(typeof(SystemResponse));
	RegisterPacket(typeof(SystemLogRequest));
	RegisterPacket(typeof(SystemLogResponse));
	RegisterPacket(typeof(SystemReportRequest));
	RegisterPacket(typeof(SystemReportResponse));
	RegisterPacket(typeof(SystemInfoRequest));
	RegisterPacket(typeof(SystemInfoResponse));
	RegisterPacket(typeof(SystemMessageRequest));
	RegisterPacket(typeof(SystemMessageResponse));

	RegisterPacket(typeof(AuthenticateRequest));
	RegisterPacket(typeof(AuthenticateResponse));
	RegisterPacket(typeof(UnAuthenticateRequest));
	RegisterPacket(typeof(UnAuthenticateResponse));
	RegisterPacket(typeof(AuthenticateSNSRequest));
	RegisterPacket(typeof(AuthenticateSNSResponse));

	RegisterPacket(typeof(FindUserRequest));
	RegisterPacket(typeof(FindUserResponse));

	RegisterPacket(typeof(UserDataRequest));
	RegisterPacket(typeof(UserDataResponse));
	RegisterPacket(typeof(UpdateUserDataRequest));
	RegisterPacket(typeof(UpdateUserDataResponse));
	RegisterPacket(typeof(DeleteUserDataRequest));
	RegisterPacket(typeof(DeleteUserDataResponse));
	RegisterPacket(typeof(FindUserDataRequest));
	RegisterPacket(typeof(FindUserDataResponse));

	RegisterPacket(typeof(TemplateRequest));
	RegisterPacket(typeof(TemplateResponse));
	RegisterPacket(typeof(TInstanceRequest));
	RegisterPacket(typeof(TInstanceResponse));
	RegisterPacket(typeof(UpdateTInstanceRequest));
	RegisterPacket(typeof(UpdateTInstanceResponse));
	RegisterPacket(typeof(DeleteTInstanceRequest));
	RegisterPacket(typeof(DeleteTInstanceResponse));
	RegisterPacket(typeof(TISubDataRequest));
	RegisterPacket(typeof(TISubDataResponse));
	RegisterPacket(typeof(UpdateTISubDataRequest));
	RegisterPacket(typeof(UpdateTISubDataResponse));

	RegisterPacket(typeof(JoinRoomRequest));
	RegisterPacket(typeof(JoinRoomResponse));
	RegisterPacket(typeof(LeaveRoomRequest));
	RegisterPacket(typeof(LeaveRoomResponse));

	RegisterPacket(typeof(LeaderBoardRequest));
	RegisterPacket(typeof(LeaderBoardResponse));
	RegisterPacket(typeof(UpdateLeaderBoardRequest));
	RegisterPacket(typeof(UpdateLeaderBoardResponse));
	RegisterPacket(typeof(DeleteLeaderBoardRequest));
	RegisterPacket(typeof(DeleteLeaderBoardResponse));
	RegisterPacket(typeof(LeaderBoardUserListRequest));
	RegisterPacket(typeof(LeaderBoardUserListResponse));
	RegisterPacket(typeof(LeaderBoardRankRequest));
	RegisterPacket(typeof(LeaderBoardRankResponse));

	RegisterPacket(typeof(UpdateSNSInfoRequest));
	RegisterPacket(typeof(UpdateSNSInfoResponse));
	RegisterPacket(typeof(SNSFriendsRequest));
	RegisterPacket(typeof(SNSFriendsResponse));
	RegisterPacket(typeof(SNSFriendDetailRequest));
	RegisterPacket(typeof(SNSFriendDetailResponse));
	RegisterPacket(typeof(P2PRequest));

	RegisterPacket(typeof(IAPHistoryRequest));
	RegisterPacket(typeof(IAPHistoryResponse));
	RegisterPacket(typeof(UpdateIAPRequest));
	RegisterPacket(typeof(UpdateIAPResponse));

	RegisterPacket(typeof(MatchmakingDataRequest));
	RegisterPacket(typeof(MatchmakingDataResponse));
	RegisterPacket(typeof(JoinRoomRequest));
	RegisterPacket(typeof(JoinRoomResponse));
	RegisterPacket(typeof(LeaveRoomRequest));
	RegisterPacket(typeof(LeaveRoomResponse));
	RegisterPacket(typeof(RelayRoomDataRequest));
	RegisterPacket(typeof(RelayRoomDataResponse));

	RegisterPacket(typeof(FindSnsUserRequest));
	RegisterPacket(typeof(FindSnsUserResponse));
	
	RegisterPacket(typeof(MailBoxRequest));
	RegisterPacket(typeof(MailBoxResponse));
	RegisterPacket(typeof(MailUpdateRequest));
	RegisterPacket(typeof(MailUpdateResponse));
	RegisterPacket(typeof(MailDeleteRequest));
	RegisterPacket(typeof(MailDeleteResponse));
	RegisterPacket(typeof(MailBoxCheckNewRequest));
	RegisterPacket(typeof(MailBoxCheckNewResponse));
	
	RegisterPacket(typeof(NorneFen.GDK.ChatChannelRequest));
	RegisterPacket(typeof(NorneFen.GDK.ChaChannelResponse));
	RegisterPacket(typeof(NorneFen.GDK.ChatEnterRequest));
	RegisterPacket(typeof(NorneFen.GDK.ChatEnterResponse));
	RegisterPacket(typeof(NorneFen.GDK.ChatLeaveRequest));
	RegisterPacket(typeof(NorneFen.GDK.ChatLeaveResponse));
	RegisterPacket(typeof(NorneFen.GDK.ChatMessageRequest));
	RegisterPacket(typeof(NorneFen.GDK.ChatMessageResponse));
	RegisterPacket(typeof(CouponRequest));
	RegisterPacket(typeof(CouponResponse));

	mPacketRegistered = true;
}

/// <summary>
/// Active requests are checked before timed-out ones; the result is null if neither table has the
/// id.
/// </summary>
public RequestPacket GetRequest(int packetId)
{
	RequestPacket packet;
	if (mRequestPacketDict.TryGetValue(packetId, out packet)) return packet;
	if (mTimeoutRequestPacketDict.TryGetValue(packetId, out packet)) return packet;
	return null;
}

private void AddRequest(RequestPacket request)
{
	mRequestPacketDict.Add(request.packetId, request);
	mRequestPacketList.Add(request);
}

/// <summary>
/// clearPacket=false removes the entry but leaves the object alive for reuse, as the resend paths
/// need. true clears it and returns it to the pool. Unknown ids only log a warning.
/// </summary>
public void RemoveRequest(int packetId, bool clearPacket)
{
	if (debug) LogMon.Log("NetworkManager.RemoveRequest(" + packetId + ")");
	RequestPacket packet;
	if (mRequestPacketDict.TryGetValue(packetId, out packet))
	{
		if (debug) LogMon.Log("<color=#0000ff>NetworkManager.RemoveRequest() : packetId (" + packetId + "), packetData (" + (packet.packetData == null ? "<null>" : packet.packetData.GetType().ToString()) + ")</color>");
		if (clearPacket)
		{
			packet.Clear();
			ObjectPoolManager.Return(packet);
		}
		if (!mRequestPacketDict.Remove(packetId) || !mRequestPacketList.Remove(packet))
			LogMon.LogError("NetworkManager.RemovePacket() error : Dict and List is not same !!!");
	}
	else if (mTimeoutRequestPacketDict.TryGetValue(packetId, out packet))
	{
		if (debug) LogMon.Log("<color=#0000ff>NetworkManager.RemoveRequest() : (Timeout) packetId (" + packetId + "), packetData (" + (packet.packetData == null ? "<null>" : packet.packetData.GetType().ToString()) + ")</color>");
		if (clearPacket)
		{
			packet.Clear();
			ObjectPoolManager.Return(packet);
		}
		if (!mTimeoutRequestPacketDict.Remove(packetId) || !mTimeoutRequestPacketList.Remove(packet))
			LogMon.LogError("NetworkManager.RemovePacket() error : Dict and List is not same !!!");
	}
	else
		LogMon.LogWarning("NetworkManager.RemoveRequest() : can't find packetId (" + packetId + ") !!!");
}

/// <summary>
/// Lets a listener detach one callback from every pending and timed-out request.
/// </summary>
public void RemoveRequestDelegate(Action<RequestPacket, ResponsePacket> onResponse)
{
	for (int i = 0; i < mRequestPacketList.Count; ++i)
	{
		RequestPacket packet = mRequestPacketList[i];
		if (packet == null)
			continue;
		packet.delegates.Remove(onResponse);
	}
	for (int i = 0; i < mTimeoutRequestPacketList.Count; ++i)
	{
		RequestPacket packet = mTimeoutRequestPacketList[i];
		if (packet == null)
			continue;
		packet.delegates.Remove(onResponse);
	}
}

/// <summary>
/// Visits a null-free snapshot of active and then timed-out requests, so the callback may change
/// either list.
/// </summary>
public void TraverseRequest(Action<RequestPacket> onTraverse)
{
	if (onTraverse == null)
		return;
	mTempRequestList.Clear();
	for (int i = 0; i < mRequestPacketList.Count; ++i)
	{
		RequestPacket request = mRequestPacketList[i];
		if (request != null)
			mTempRequestList.Add(request);
	}
	for (int i = 0; i < mTimeoutRequestPacketList.Count; ++i)
	{
		RequestPacket request = mTimeoutRequestPacketList[i];
		if (request != null)
			mTempRequestList.Add(request);
	}
	foreach (RequestPacket packet in mTempRequestList)
		onTraverse(packet);
	mTempRequestList.Clear();
}

/// <summary>
/// Moves a request out of the active tables. If it is already in the timeout table it is not added
/// twice, but it is still removed from the active ones.
/// </summary>
public void MoveToTimeoutRequest(RequestPacket request)
{
	mRequestPacketDict.Remove(request.packetId);
	mRequestPacketList.Remove(request);
	if (!mTimeoutRequestPacketDict.ContainsKey(request.packetId))
	{
		mTimeoutRequestPacketDict.Add(request.packetId, request);
		mTimeoutRequestPacketList.Add(request);
	}
}

/// <summary>
/// Fails all active requests with the given code. For DISCONNECTED, requests marked
/// waitForReconnection are left pending.
/// </summary>
public void InvokeRequests(NetworkErrorCode errorCode, string errorString)
{
	mTempRequestList.Clear();
	for (int i = 0; i < mRequestPacketList.Count; ++i)
		mTempRequestList.Add(mRequestPacketList[i]);
	for (int i = 0; i < mTempRequestList.Count; ++i)
	{
		RequestPacket packet = mTempRequestList[i];
		if (errorCode == NetworkErrorCode.DISCONNECTED && packet.packetData.waitForReconnection)
			continue;
		packet.InvokeDelegates(api, errorCode, errorString);
	}
	mTempRequestList.Clear();
}

/// <summary>
/// Pools every active and timed-out request without invoking its callbacks, then empties those
/// tables.
/// </summary>
public void ClearRequests()
{
	LogMon.Log("NetworkManager.ClearRequests() : Packets (" + mRequestPacketList.Count.ToString() + ")");
	mTempRequestList.Clear();
	for (int i = 0; i < mRequestPacketList.Count; ++i)
		mTempRequestList.Add(mRequestPacketList[i]);
	for (int i = 0; i < mTimeoutRequestPacketList.Count; ++i)
		mTempRequestList.Add(mTimeoutRequestPacketList[i]);
	for (int i = 0; i < mTempRequestList.Count; ++i)
	{
		mTempRequestList[i].Clear();
		ObjectPoolManager.Return(mTempRequestList[i]);
	}
	mTempRequestList.Clear();
	mRequestPacketDict.Clear();
	mRequestPacketList.Clear();
	mTimeoutRequestPacketDict.Clear();
	mTimeoutRequestPacketList.Clear();
}

/// <summary>
/// Rejects types that DataManager does not know or that are not network classes. A handler is
/// created the first time its packetType is seen, and further types add ops to it.
/// </summary>
public void RegisterPacket(Type packetDataType)
{
	DataManager.DataClass dataClass = ManagerBase<DataManager>.instance.GetDataClass(packetDataType);
	if (dataClass == null)
	{
		LogMon.LogError("NetworkManager.RegisterPacket() error : packetDataType (" + packetDataType + ") is not IDataContainer !!!");
		return;
	}
	if (!dataClass.isNetworkClass)
	{
		LogMon.LogError("NetworkManager.RegisterPacket() error : packetDataType (" + packetDataType + ") is not NetworkClass !!!");
		return;
	}

	PacketHandler handler;
	if (!mPacketHandlerDict.TryGetValue(dataClass.networkData.packetType, out handler))
	{
		handler = new PacketHandler(this, dataClass.networkData.packetType);
		mPacketHandlerDict.Add(dataClass.networkData.packetType, handler);
	}
	handler.SetPacketDataType(dataClass.networkData.packetOp, packetDataType);
}

/// <summary>
/// Resolves packetType and packetOp from the data type's metadata; returns null for unknown or
/// non-network types.
/// </summary>
public RequestPacket NewRequestPacket(Type requestDataType, params Action<RequestPacket, ResponsePacket>[] onResponses)
{
	DataManager.DataClass dataClass = ManagerBase<DataManager>.instance.GetDataClass(requestDataType);
	if (dataClass == null)
	{
		LogMon.LogError("NetworkManager.NewRequestPacket() error : requestDataType (" + requestDataType + ") is not IDataContainer !!!");
		return null;
	}
	if (!dataClass.isNetworkClass)
	{
		LogMon.LogError("NetworkManager.NewRequestPacket() error : requestDataType (" + requestDataType + ") is not NetworkClass !!!");
		return null;
	}
	return NewRequestPacket(dataClass.networkData.packetType, dataClass.networkData.packetOp, onResponses);
}

/// <summary>
/// Returns null when no handler is registered for packetType.
/// </summary>
public RequestPacket NewRequestPacket(byte packetType, byte packetOp, params Action<RequestPacket, ResponsePacket>[] onResponses)
{
	PacketHandler handler;
	if (!mPacketHandlerDict.TryGetValue(packetType, out handler))
		return null;
	RequestPacket request = handler.NewRequest(packetOp, onResponses);
	if (request.packetData != null && request.packetData.timeOut == -1)
		request.packetData.timeOut = defaultResponseTimeout;
	return request;
}

public Type GetRequestType(byte packetType, byte packetOp)
{
	PacketHandler handler;
	if (!mPacketHandlerDict.TryGetValue(packetType, out handler))
		return null;
	return handler.GetRequestDataType(packetOp);
}

/// <summary>
/// Creates a response from the pool-backed handler and attaches the given request, which may be
/// null.
/// </summary>
public ResponsePacket NewResponsePacket(byte packetType, byte packetOp, RequestPacket request = null)
{
	PacketHandler handler;
	if (!mPacketHandlerDict.TryGetValue(packetType, out handler))
		return null;
	ResponsePacket response = handler.NewResponse(packetOp);
	response.request = request;
	return response;
}

/// <summary>
/// Lists active requests one per line as "type (id)".
/// </summary>
public string ReportWaitingRequests()
{
	string result = string.Empty;
	for (int i = 0; i < mRequestPacketList.Count; ++i)
	{
		if (!string.IsNullOrEmpty(result))
			result += "\n";
		result += mRequestPacketList[i].packetData.GetType() + " (" + mRequestPacketList[i].packetId + ")";
	}
	return result;
}

/// <summary>
/// Only one packet can be expanded at a time; opening another replaces the current one.
/// </summary>
protected virtual void DrawAdminWaitingReuqests()
{
	for (int i = 0; i < mRequestPacketList.Count; ++i)
	{
		RequestPacket packet = mRequestPacketList[i];
		UnityGUI.BeginHorizontal();
		UnityGUI.Label($"{packet.packetData.GetType()} ({packet.packetId})", string.Empty);
		if (mOpenedWaitingPacket == packet && UnityGUI.Button("Close"))
			mOpenedWaitingPacket = null;
		else if (mOpenedWaitingPacket != packet && UnityGUI.Button("Open"))
			mOpenedWaitingPacket = packet;
		UnityGUI.EndHorizontal();
		if (mOpenedWaitingPacket == packet)
			UnityGUI.Text(packet.packetData.ToJson());
	}
}
#endregion

#region Stats
/// <summary>
/// Packs the type into bits 16 and up and the op into the low bits; for example, type 3 and op 5
/// give 196608 | 5 = 196613.
/// </summary>
public static int PacketUID(byte packetType, byte packetOp)
{
	return ((packetType << 16) | (packetOp));
}

/// <summary>
/// Creates a stats entry the first time a type/op pair is seen and adds it to both the dictionary
/// and the sort list.
/// </summary>
protected PacketStats GetPacketStats(byte packetType, byte packetOp)
{
	int packetUid = PacketUID(packetType, packetOp);
	PacketStats stats;
	if (!mPacketStatsDict.TryGetValue(packetUid, out stats))
	{
		stats = new PacketStats();
		stats.requestType = GetRequestType(packetType, packetOp);
		stats.packetType = packetType;
		stats.packetOp = packetOp;
		mPacketStatsDict.Add(packetUid, stats);
		mPacketStatsList.Add(stats);
	}
	return stats;
}

public void AddRequestStats(RequestPacket packet)
{
	PacketStats stats = GetPacketStats(packet.packetType, packet.packetOp);
	++stats.requested;
}

public void AddReceivedStats(ResponsePacket packet)
{
	PacketStats stats = GetPacketStats(packet.packetType, packet.packetOp);
	++stats.received;
}

/// <summary>
/// Only final packets linked to a request count. The mean is updated incrementally: with a mean of
/// 2 over 2 responses, a new time of 5 gives (2*2+5)/3 = 3.
/// </summary>
public void AddResponseStats(ResponsePacket packet)
{
	PacketStats stats = GetPacketStats(packet.packetType, packet.packetOp);
	if (packet.isLastPacket && packet.request != null)
	{
		float responseTime = packet.request.waitingTime;
		++stats.responseCount;
		if (responseTime > stats.maxResponseTime)
			stats.maxResponseTime = responseTime;
		stats.avrResponseTime = (stats.avrResponseTime * (stats.responseCount - 1) + responseTime) / stats.responseCount;
	}
}

protected void DrawAdminStats()
{
	UnityGUI.Label("----- Statistics ------", string.Empty);
	// Sorted in place on every draw, so list order changes over time while the dictionary stays
	// the same.
	mPacketStatsList.Sort(CompareStats);
	for (int i = 0; i < mPacketStatsList.Count; ++i)
	{
		PacketStats stats = mPacketStatsList[i];
		UnityGUI.Label($"{stats.requestType.Name}({stats.packetType}/{stats.packetOp}) - S({stats.requested.ToString("N0")}), R({stats.received.ToString("N0")}), RS({stats.responseCount.ToString("N0")}) Time({stats.maxResponseTime} / {stats.avrResponseTime})", string.Empty);
	}
}

/// <summary>
/// Orders by descending average response time, slowest first.
/// </summary>
protected virtual int CompareStats(PacketStats s1, PacketStats s2)
{
	if (s1.avrResponseTime > s2.avrResponseTime)
		return -1;
	if (s1.avrResponseTime < s2.avrResponseTime)
		return 1;
	return 0;
}
#endregion Stats

#region Debug
// testing
[EditorButton("TestConnect")]	public bool	testConnect = false;
[EditorButton("TestDisconnect")]	public bool	testDisconnect = false;
[EditorButton("TestLoop", "StartLoop", "StopLoop")]	public bool	testLoop = false;
/// <summary>
/// Lower and upper bounds in seconds for the random waits in ProcessTestLoop.
/// </summary>
public Vector2									testLoopDelay = new Vector2(0.1f, 0.5f);

public void TestConnect()
{
	if (!isConnected)
		ConnectToServer();
}

public void TestDisconnect()
{
	StartCoroutine(ProcessTestDisconnect());
}

/// <summary>
/// Disconnects with error=true, waits until the flag drops, then raises onDisconnected with "Test".
/// OnDisconnected may already have raised it once.
/// </summary>
IEnumerator ProcessTestDisconnect()
{
	DisconnectFromServer(true);
	while (isConnected)
		yield return null;
	onDisconnected.Invoke("Test");
}

/// <summary>
/// Started and stopped by name, because Unity's StopCoroutine(string) only stops coroutines started
/// with a string. Stopping reconnects if the link is down.
/// </summary>
public void TestLoop()
{
	testLoop = !testLoop;
	if (testLoop)
	{
		StartCoroutine("ProcessTestLoop");
	}
	else
	{
		StopCoroutine("ProcessTestLoop");
		if (!isConnected && !isConnecting)
			ConnectToServer();
	}
}

/// <summary>
/// After the first connection, it alternates forced disconnects and reconnects, with a random wait
/// between testLoopDelay.x and .y after each step.
/// </summary>
IEnumerator ProcessTestLoop()
{
	// waiting connection
	while (!isConnected)
		yield return null;
	yield return UnityUtil.WaitForSeconds(UnityEngine.Random.Range(testLoopDelay.x, testLoopDelay.y));
	while (true)
	{
		if (isConnected)
		{
			DisconnectFromServer(true);
			yield return UnityUtil.WaitForSeconds(UnityEngine.Random.Range(testLoopDelay.x, testLoopDelay.y));
		}
		if (!isConnected && !isConnecting)
		{
			ConnectToServer();
			yield return UnityUtil.WaitForSeconds(UnityEngine.Random.Range(testLoopDelay.x, testLoopDelay.y));
		}
		yield return null;
	}
}
#endregion Debug
}

}
