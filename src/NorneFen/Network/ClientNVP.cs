/*
 * Sends requests to a server as HTTP form posts, batching several requests into one post and
 * matching the server's replies back to them. _SendRequest hands each request's PacketUnit to
 * QueuePacket, which adds it to the newest open PacketUnitSet in mSendQueue. Update then starts a
 * SendPacket coroutine for each set that CheckPacket lets through. SendPacket posts the set's JSON
 * array and waits for a reply or a stall, and OnSendResult turns each reply entry into a
 * ResponsePacket for ClientApi.OnReceive. A set that fails stays queued and is retried after
 * packetDelay until its units expire.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

using MiniJSON;

namespace NorneFen.Network
{
	public class ClientNVP : ClientApi
	{
		private int	mSessionId;
		private UnityEngine.WWW	mWWW;

		/// <summary>
		/// Seconds that the post's progress may stay unchanged before SendPacket stops waiting,
		/// counted with Time.deltaTime.
		/// </summary>
		public float responseThreshold = 5.0f;
		public string serverURL = "PLEASE ENTER SERVER URL";
		/// <summary>
		/// Seconds after a set's last post before CheckPacket allows it to be posted again.
		/// </summary>
		public float packetDelay = 10.0f;
		/// <summary>
		/// Largest number of units QueuePacket puts in one set; once a set is full, the next
		/// request starts a new set.
		/// </summary>
		public int maxUnitsInPacket = 10;

		/// <summary>
		/// Raw packet data of one request. rawPacketType makes SetupRawPacketData allocate one of
		/// these per request, and its json becomes one element of the set's posted array.
		/// </summary>
		public class PacketUnit : RawPacketJSON
		{
			public PacketUnitSet	packetSet;
			public RequestPacket	request;
			public float	queueTime;
			public int		sentCount;
			public object	arg;

			public PacketUnit()
			{
			}

			/// <summary>
			/// Counts only retries: with addCount true, the first retry raises sentCount to 1 and
			/// returns false, the second raises it to 2 and returns true, so a unit is posted at
			/// most twice.
			/// </summary>
			public bool IsExpired(bool addCount)
			{
				if (addCount) sentCount++;

				// Double send check
				if (sentCount >= 2)
					return true;

				return false;
			}
		}

		/// <summary>
		/// A batch of units posted together. The list keeps send order for the JSON, while the
		/// dictionary finds a unit by its request packetId when a reply arrives, so the two must
		/// change together.
		/// </summary>
		public class PacketUnitSet
		{
			public UnityEngine.WWW	www;
			public string			responseError;
			public string			responseText;

			public List<PacketUnit>				packetUnits = new List<PacketUnit>();
			public Dictionary<int, PacketUnit>	packetUnitDict = new Dictionary<int, PacketUnit>();
			public UnityEngine.WWWForm			form = new UnityEngine.WWWForm();
			public float	queueTime;
			public float	sentTime;
			public int		sentCount;
			public bool		isProcessing;

			private bool	mIsDirty;
			private string	mJson;

			/// <summary>
			/// JSON array of every unit's json, rebuilt only after SetDirty so that repeated posts
			/// of an unchanged set reuse the cached string.
			/// </summary>
			public string json
			{
				get
				{
					if (mIsDirty) UpdateJson();
					return mJson;
				}
			}

			public void UpdateJson()
			{
				List<object>	jsonPackets = new List<object>();
				for (int i = 0 ; i < packetUnits.Count ; i++)
				{
					jsonPackets.Add(packetUnits [i].json);
				}
				mJson = Json.Serialize(jsonPackets);
				mIsDirty = false;
			}

			public void SetDirty()
			{
				mIsDirty = true;
			}

			public int	serverOKCount;
			public int	serverErrorCount;
		}

		private List<PacketUnitSet> mSendQueue = new List<PacketUnitSet>();

		/// <summary>Type name of current network client.</summary>
		public override string	clientType	{ get { return "NorneFen_NVP"; } }
		public override Type	rawPacketType { get { return typeof(PacketUnit); } }

		protected virtual void Awake()
		{
		}

		/// <summary>Connect to server.</summary>
		public override void Connect()
		{
			// There is no lasting connection, since every send is a separate post, so connecting
			// and disconnecting are reported at once.
			OnConnected(string.Empty);
		}

		/// <summary>Disconnect from server.</summary>
		public override void Disconnect()
		{
			OnDisconnected(string.Empty);
		}

		protected override void _SendRequest(RequestPacket request)
		{
			PacketUnit	pakcetUnit = request.rawPacketData as PacketUnit;
			QueuePacket(pakcetUnit);
		}

		protected virtual void Update()
		{
			// Pop sent packets to web page
			if (mSendQueue.Count == 0)
				return;

			// A set that is still posting is skipped, so one set never has two posts in flight.
			for (int i = 0; i < mSendQueue.Count; i++)
			{
				if (mSendQueue[i].isProcessing)
					continue;

				bool drop;
				// A false result with drop set means every unit has expired; RemoveAt followed by
				// i-- keeps the loop on the next set.
				if(!CheckPacket(mSendQueue[i], out drop))
				{
					// Drop packet unit
					if (drop)
						mSendQueue.RemoveAt(i--);

					continue;
				}

				StartCoroutine(SendPacket(mSendQueue[i]));
			}
		}

		private bool CheckPacket(PacketUnitSet packetSet, out bool drop)
		{
			drop = false;

			// Zero means the set has not been posted since a unit was last added, so it goes out
			// at once.
			if (packetSet.sentTime == 0)
				return true;

			if (Time.time - packetSet.sentTime < packetDelay)
				return false;

			// The i-- after RemovePacketUnit keeps the index on the unit that moved into the freed
			// slot.
			for (int i = 0 ; i < packetSet.packetUnits.Count ; i++)
			{
				if (packetSet.packetUnits [i].IsExpired(true))
				{
					LogMon.LogWarning("ClientNVP.Update() warning : packet dropped '" + packetSet.packetUnits [i].request.packetType + "'");
					packetSet.packetUnits [i].request.InvokeDelegates(this, NetworkErrorCode.ERROR_START, "Expired");
					RemovePacketUnit(packetSet.packetUnits [i--]);
				}
			}

			if (packetSet.packetUnits.Count == 0)
			{
				drop= true;
				return false;
			}

			return true;
		}

		protected virtual PacketUnit QueuePacket(PacketUnit packetUnit)
		{
			PacketUnitSet	set = null;

			if (mSendQueue.Count > 0)
			{
				set = mSendQueue [mSendQueue.Count - 1];
				// A set that is already posting, or that holds maxUnitsInPacket units, is closed,
				// so the unit starts a new set at the end of the queue.
				if (set.isProcessing || set.packetUnits.Count >= maxUnitsInPacket)
					set = null;
			}

			if (set == null)
			{
				set = new PacketUnitSet();
				set.queueTime = Time.time;
				mSendQueue.Add(set);
			}
			packetUnit.packetSet	= set;

			// Clearing sentTime makes CheckPacket post the grown set on the next Update, without
			// waiting for packetDelay.
			set.sentTime = 0;
			set.packetUnits.Add(packetUnit);
			// Dictionary.Add throws if the set already holds a unit with the same packetId.
			set.packetUnitDict.Add(packetUnit.request.packetId, packetUnit);
			set.sentCount = 0;
			set.SetDirty();

			return packetUnit;
		}

		protected void RemovePacketUnit(PacketUnit packetUnit)
		{
			packetUnit.packetSet.packetUnits.Remove(packetUnit);
			packetUnit.packetSet.packetUnitDict.Remove(packetUnit.request.packetId);
			packetUnit.packetSet.SetDirty();
		}

		protected void RemovePacket(PacketUnitSet packetSet)
		{
			mSendQueue.Remove(packetSet);
		}

		/// <summary>
		/// The wait ends when the post finishes or when its progress has not changed for
		/// responseThreshold seconds. For example, with a threshold of 5, a post that stalls at 0.4
		/// progress is abandoned after about 5 seconds of unchanged frames.
		/// </summary>
		protected virtual IEnumerator SendPacket(PacketUnitSet packetSet)
		{
			StringBuilder	sb	= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
			sb.Length = 0;
			LogMon.Log(sb.Append("<color=#0000ff>ClientNVP.SendPacket()</color> : ").Append(packetSet.json).ToString_GC());
			sb.Length = 0;
			ObjectPoolManager.Return(sb);

			packetSet.isProcessing = true;
			packetSet.sentTime = Time.time;
			packetSet.form = new UnityEngine.WWWForm();
			packetSet.form.AddField("Packet", packetSet.json);
			// A WWW built with a form posts to serverURL, and the form's single Packet field
			// carries the set's JSON.
			packetSet.www = new UnityEngine.WWW(serverURL, packetSet.form);

			float	elapsed = 0;
			float	progress = 0;
			while (true)
			{
				yield return null;
				if (packetSet.www.isDone)
					break;

				if (progress == packetSet.www.progress)
				{
					elapsed += Time.deltaTime;
					if (elapsed >= responseThreshold)
						break;
				}
				else elapsed = 0.0f;

				progress = packetSet.www.progress;
			}

			if (!packetSet.www.isDone)
			{
				packetSet.responseError = string.IsNullOrEmpty(packetSet.www.error) ? "No Response" : packetSet.www.error;
				packetSet.responseText = string.Empty;
			}
			else
			{
				packetSet.responseError = packetSet.www.error;
				packetSet.responseText = packetSet.www.text;
			}

			packetSet.www.Dispose();
			packetSet.www = null;

			// isProcessing is cleared only after the result is handled, so Update cannot post the
			// set again in the meantime. A set that OnSendResult leaves queued is posted again
			// once packetDelay has passed since sentTime.
			OnSendResult(packetSet);
			packetSet.isProcessing = false;
		}

		protected void ClearPackets()
		{
			mSendQueue.Clear();
		}

		//===============================================================================================
		protected Dictionary<string, object>	PreparePacket(int packetType, int packetId)
		{
			// Builds the common header fields of a request as a map from names to values.
			return new Dictionary<string, object>()
			{
				{"Type", packetType},
				{"PacketId", packetId},
				{"GameName", AppManager.instance.appName},
				{"SessionId", mSessionId},
			};
		}

		//===============================================================================================

		protected virtual void OnSendResult(PacketUnitSet packetSet)
		{
			// A transport error only counts the failure; the set stays queued for a retry.
			if (string.IsNullOrEmpty(packetSet.responseError))
			{
				StringBuilder	sb	= ObjectPoolManager.New<StringBuilder>(int.MaxValue);
				sb.Length = 0;
				LogMon.Log(sb.Append("<color=#0000ff>ClientNVP.OnSendResult() ok returned</color> : ").Append(packetSet.responseText).ToString_GC());
				sb.Length = 0;
				ObjectPoolManager.Return(sb);

				packetSet.serverOKCount++;

				// When every reply entry was handled, any units still left got no reply, so their
				// requests receive NORESPONSE and the set leaves the queue. After a parse failure
				// or an unhandled entry, the set stays queued.
				if (OnReceive(packetSet) && packetSet.queueTime != 0.0f)
				{
					// Units left without response
					for (int i = 0 ; i < packetSet.packetUnits.Count ; i++)
					{
						PacketUnit	packetUnit = packetSet.packetUnits [i];
						LogMon.LogWarning("ClientNVP.OnSendResult() warning : packet unit is not empty '" + packetUnit.json + "' !!!");
						packetUnit.request.InvokeDelegates(this, NetworkErrorCode.NORESPONSE, "No Response");
					}
					RemovePacket(packetSet);
				}
			}
			else
			{
				LogMon.LogWarning("ClientNVP.OnSendResult() warning : error returned - " + packetSet.responseError);
				packetSet.serverErrorCount++;
			}
		}

		//===============================================================================================
		bool OnReceive(PacketUnitSet packetSet)
		{
			bool	ret = true;

			string	jsonString = packetSet.responseText;
			// The reply body must be a JSON array with one object per answered unit.
			List<object>	jsonObject = Json.Deserialize(jsonString) as List<object>;
			if (jsonObject == null)
			{
				LogMon.LogError("ClientNVP.OnReceive() error : can't parse packet '" + packetSet.responseText + "' !!!");
				return false;
			}

			// Foreach
			for (int i = 0 ; i < jsonObject.Count ; i++)
			{
				Dictionary<string, object>	data = jsonObject[i] as Dictionary<string, object>;
				if (data == null)
				{
					ret = false;
					continue;
				}

				// ret becomes false when a reply entry is not an object or is not handled, so ret
				// stays true only if every entry was handled.
				if (!OnReceive(packetSet, data))
					ret = false;
			}

			return ret;
		}

		bool OnReceive(PacketUnitSet packetSet, Dictionary<string, object> data)
		{
			int		packetId = 0;
			int		packetType = 0;
			string	result = string.Empty;

			// Each entry needs PacketId, Type and Result; if any of them is missing, the entry is
			// rejected.
			if (!MiniJSON.Util.ParseInt(data, "PacketId", ref packetId) ||
				!MiniJSON.Util.ParseInt(data, "Type", ref packetType) ||
				!MiniJSON.Util.ParseString(data, "Result", ref result))
			{
				LogMon.LogError("ClientNVP.OnReceive() error : can't parse packet '" + MiniJSON.Json.Serialize(data) + "' !!!");
				return false;
			}

			/// find request packet
			PacketUnit	unit;
			// A reply entry is matched only against the units of the set that was posted.
			if (!packetSet.packetUnitDict.TryGetValue(packetId, out unit))
			{
				LogMon.LogError("ClientNVP.OnReceive() error : can't find PacketUnit '" + MiniJSON.Json.Serialize(data) + "' ," + packetId + " !!!");
				return false;
			}

			/// create response
			ResponsePacket response = NewResponsePacket((byte)packetType, 0, unit.request);
			// The response carries the unit's request and packet op 0, and DeserializeClass then
			// copies the entry's fields into its packetData.
			if (response == null)
			{
				LogMon.LogError("ClientNVP.OnReceive() error : NewResponsePacket() failed '" + MiniJSON.Json.Serialize(data) + "' ," + packetType + " !!!");
				return false;
			}
			MiniJSON.Converter.DeserializeClass(data, response.packetData);

			// Any Result other than OK marks the response as a server error, with the Result text
			// as its message.
			if (result != "OK")
			{
				response.errorCode = NetworkErrorCode.SERVER;
				response.errorString = result ?? "<null>";
			}

			/// get response from packat unit
			bool ret = OnReceive(response);
			// Only a response that ClientApi.OnReceive accepts removes its unit, so an unhandled
			// unit stays in the set.
			if (ret)
			{
				packetSet.packetUnits.Remove(unit);
				packetSet.packetUnitDict.Remove(unit.request.packetId);
			}
			
			return ret;
		}

		//===============================================================================================
	}
}
