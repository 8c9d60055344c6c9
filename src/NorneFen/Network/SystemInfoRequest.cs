/*
 * Sends the client's system details and applies the reply: the server time initialises Clock and
 * asset bundle sizes go to AssetBundleManager. The request goes out without authentication and
 * without waiting for reconnection. Send checks each optional manager for null, so a field whose
 * manager is missing keeps its default. NewDummyResponse supplies the device's UTC time, so Clock
 * can start without a server.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.Network
{
	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Info)]
	public class SystemInfoRequest : RequestPacketData
	{
		[PacketDataMemberAttribute(1)]
		public string Version;

		[PacketDataMemberAttribute(2)]
		public Dictionary<string, string> Infomations;

		[PacketDataMemberAttribute(3)]
		public string IpAddress;

		[PacketDataMemberAttribute(4)]
		public string NotificationProvider;

		[PacketDataMemberAttribute(5)]
		public string NotificationRegistrationId;

		[PacketDataMemberAttribute(6)]
		public string Language;

		//--------------------------------------------------------------------------------
		public SystemInfoRequest() { }

		//--------------------------------------------------------------------------------
		public override bool needAuthentication { get { return false; } }

		//--------------------------------------------------------------------------------
		public override bool waitForReconnection { get { return false; } }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			Version = null;

			Infomations = null;

			IpAddress = null;

			NotificationProvider = null;
			NotificationRegistrationId = null;

			Language = null;
		}

		//--------------------------------------------------------------------------------
		static Dictionary<string, string> mEmptyInformations = new Dictionary<string, string>();

		//--------------------------------------------------------------------------------
		public static void Send(Action<RequestPacket, ResponsePacket> onResponse)
		{
			var packet = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(SystemInfoRequest), onResponse);
			var request = packet.packetData as SystemInfoRequest;
			{
				request.IpAddress = NetworkManager.instance.publicIpAddress;
				if (AppManager.instance != null)
				{
					request.Version = AppManager.instance.buildVersion;
					request.Infomations = AppManager.instance.systemInformations;
				}
				else
				{
					// Without AppManager the version goes out as an empty string and the map as an
					// empty dictionary, never as null.
					request.Version = string.Empty;
					request.Infomations = mEmptyInformations;
				}

				// There is no else branch: without NotificationManager both notification fields
				// stay null.
				if (NotificationManager.instance != null)
				{
					request.NotificationProvider = NotificationManager.instance.providerName;
					request.NotificationRegistrationId = NotificationManager.instance.registrationId;
				}

				if (LocalizationManager.instance != null)
				{
					// Sent as the text returned by currentLanguage.ToString().
					request.Language = LocalizationManager.instance.currentLanguage.ToString();
				}

			}
			ManagerBase<NetworkManager>.instance.SendRequest(packet);
		}

		//--------------------------------------------------------------------------------
		public override ResponsePacket NewDummyResponse()
		{
			var response = base.NewDummyResponse();
			var data = response.packetData as SystemInfoResponse;
			{
				// The device's UTC time has Kind Utc, so OnPostReceive accepts it and passes it to
				// Clock.Init.
				data.ServerTime = DateTime.UtcNow;
			}
			return response;
		}
	}

	//--------------------------------------------------------------------------------
	[PacketDataAttribute("System", (byte)BasePacketType.System, (byte)BasePacketOp.Info)]
	public class SystemInfoResponse : ResponsePacketData
	{
		[PacketDataMemberAttribute(1)]
		public bool NeedUpdate;

		[PacketDataMemberAttribute(2)]
		public DateTime ServerTime = DateTime.MinValue;

		/// <summary>
		/// String keys with long values, handed unchanged to SetAssetBundleSizes.
		/// </summary>
		[PacketDataMemberAttribute(10)]
		public Dictionary<string, long> AssetBundles;

		//--------------------------------------------------------------------------------
		public SystemInfoResponse() { }

		//--------------------------------------------------------------------------------
		public override void Clear()
		{
			base.Clear();

			NeedUpdate = false;

			ServerTime = DateTime.MinValue;

			AssetBundles = null;
		}

		//--------------------------------------------------------------------------------
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// Everything below runs only on an OK code; any other code leaves Clock and asset
			// sizes untouched.
			if (response.errorCode == NetworkErrorCode.OK)
			{
				// A missing server time falls back to the device's UTC time, which has Kind Utc
				// and so passes the check below.
				if (ServerTime == DateTime.MinValue)
					ServerTime = DateTime.UtcNow;

				// A time with Unspecified Kind is logged and Clock is not initialised; a Local
				// time is converted first, so Clock.Init always receives a UTC value.
				if (ServerTime.Kind == DateTimeKind.Unspecified)
				{
					LogMon.LogError("SystemInfoResponse.OnPostReceive() error : ServerTime (" + ServerTime + ") is unspecified !!!");
				}
				else
				{
					if (ServerTime == DateTime.MinValue)
						ServerTime = DateTime.UtcNow;
					else if (ServerTime.Kind == DateTimeKind.Local)
						ServerTime = ServerTime.ToUniversalTime();

					Clock.Init(ServerTime);
				}

				// Sizes are forwarded only when the reply contains them and AssetBundleManager
				// exists.
				if (AssetBundles != null && AssetBundleManager.instance != null)
				{
					AssetBundleManager.instance.SetAssetBundleSizes(AssetBundles);
				}
			}
		}
	}
}
