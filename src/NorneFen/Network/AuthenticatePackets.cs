/*
 * Defines the request and response packet pairs for logging in, logging out and linking an SNS
 * account, each pair tagged with the same name, packet type and operation. Each request's static
 * Send asks NetworkManager for a new request packet holding the response callbacks, fills its
 * fields and passes it to SendRequest. Each request can also build a local dummy response from its
 * own fields, and the responses reach back through requestPacket to read the user id their request
 * sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.Network
{
	//
	//Login
	//
	[PacketData("Authenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.Data)]
	public class AuthenticateRequest : RequestPacketData
	{
		//	Guid UserId : NULL
		[PacketDataMember(1)]
		public Guid UserId;
		//	string UserName : NULL
		[PacketDataMember(2)]
		public string UserName;
		//	Dictionary<string, object> AuthValues : NULL
		[PacketDataMember(3)]
		public Dictionary<string, object> AuthValues;	// Token, AuthId, SerialNo, GoogleID, MacAddress, DeviceId
		//	bool AllowCreate : NULL
		[PacketDataMember(4)]
		public bool AllowCreate;
		//	bool IsReauth : NULL
		[PacketDataMember(5)]
		public bool IsReauth;

		[PacketDataMember(10)]
		public Guid AuthId;

		/// <summary>
		/// False because this request is itself the login step, so it declares it can go out
		/// without prior authentication.
		/// </summary>
		public override bool needAuthentication
		{
			get { return false; }
		}

		/// <summary>
		/// Also false: this request does not declare a wait for reconnection.
		/// </summary>
		public override bool waitForReconnection
		{
			get { return false; }
		}

		/// <summary>
		/// Resets the base fields and every field here, so the packet data carries nothing into its
		/// next use.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			UserName = string.Empty;
			AuthValues = null;
			AllowCreate = false;
			IsReauth = false;
			AuthId = Guid.Empty;
		}
		//올바른 코딩이 아님. (사용하지 말것)
		static Dictionary<string, object> mEmptyValues = new Dictionary<string, object>();
		/// <summary>
		/// The caller's dictionary, or the shared static one when null, is changed in place: its
		/// DeviceId entry is set to deviceId whether or not one existed. UserName is not a
		/// parameter but comes from the device name Unity reports.
		/// </summary>
		public static void Send(Guid userId, Guid authId, string deviceId, Dictionary<string, object> authValues, bool allowCreate, bool isReauth, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			RequestPacket request = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(AuthenticateRequest), onResponse);
			AuthenticateRequest requestData = request.packetData as AuthenticateRequest;
			if (authValues == null)
				authValues = mEmptyValues;

			if (authValues.ContainsKey("DeviceId"))
				authValues["DeviceId"] = deviceId;
			else
				authValues.Add("DeviceId", deviceId);

			requestData.UserId = userId;
			requestData.AuthId = authId;
			requestData.UserName = SystemInfo.deviceName;
			requestData.AuthValues = authValues;
			requestData.AllowCreate = allowCreate;
			requestData.IsReauth = isReauth;
			ManagerBase<NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// Builds a response locally. Example: an empty UserId gets a new Guid, which differs from
		/// the request's, so AuthResult is Created, while a set UserId comes back unchanged and
		/// gives Authenticated. An empty UserName becomes Dummy_ plus a number from 1000 to 9999,
		/// since the integer Random.Range excludes its upper bound.
		/// </summary>
		public override ResponsePacket NewDummyResponse()
		{
			ResponsePacket response = base.NewDummyResponse();
			AuthenticateResponse responseData = response.packetData as AuthenticateResponse;
			// An empty request id makes a fresh id: the dummy creates a new user unless a user id
			// was sent.
			responseData.UserId = UserId == Guid.Empty ? Guid.NewGuid() : UserId;
			responseData.AuthId = AuthId;
			responseData.UserName = string.IsNullOrEmpty(UserName) ? "Dummy_" + UnityEngine.Random.Range(1000, 10000) : UserName;
			responseData.AuthResult = responseData.UserId == UserId ? AuthenticateResult.Authenticated : AuthenticateResult.Created;
			return response;
		}
	}

	/// <summary>
	/// The same name, type and operation as AuthenticateRequest pair this response with that
	/// request.
	/// </summary>
	[PacketData("Authenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.Data)]
	public class AuthenticateResponse : ResponsePacketData
	{
		//Guid UserId
		[PacketDataMember(1)]
		public Guid UserId;
		//string UserName
		[PacketDataMember(2)]
		public string UserName;
		//AuthenticateResult AuthResult
		[PacketDataMember(3)]
		public AuthenticateResult AuthResult;
		//Dictionary<string, string> SnsUsers
		[PacketDataMember(5)]
		public Dictionary<string, string> SnsUsers = new Dictionary<string, string>();
		[PacketDataMember(10)]
		public Guid AuthId;
		[PacketDataMember(11)]
		public DateTime LastLogout;
		
		/// <summary>
		/// SnsUsers is emptied, not replaced, so the dictionary made by the field initializer is
		/// kept; AuthResult goes back to Authenticated and LastLogout to DateTime.MinValue.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			UserName = string.Empty;
			AuthResult = AuthenticateResult.Authenticated;
			SnsUsers.Clear();
			AuthId = Guid.Empty;
			LastLogout = DateTime.MinValue;
		}

		/// <summary>
		/// Reads the UserId sent by the request this response answers, by casting the attached
		/// request's packet data to AuthenticateRequest.
		/// </summary>
		public Guid RequestUserId
		{
			get { return (requestPacket.packetData as AuthenticateRequest).UserId; }
		}
    }

	//
	// UnAuthenticate
	//
	[PacketData("UnAuthenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.Delete)]
	public class UnAuthenticateRequest : RequestPacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;
		
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
		}

		//internal
		public static void Send(Guid userId, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
            RequestPacket request = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(UnAuthenticateRequest), onResponse);
			UnAuthenticateRequest requestData = request.packetData as UnAuthenticateRequest;
			requestData.UserId = userId;
			ManagerBase<NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// The dummy logout always succeeds and echoes the request's user id; Reason is set to
		/// Error, the same value Clear uses as its default.
		/// </summary>
		public override ResponsePacket NewDummyResponse()
		{
			ResponsePacket response = base.NewDummyResponse();
			UnAuthenticateResponse responseData = response.packetData as UnAuthenticateResponse;
			responseData.UserId = UserId;
			responseData.UnAuthResult = UnAuthenticateResult.Success;
			responseData.Reason = UnAuthenticateReason.Error;
			return response;
        }
	}

	/// <summary>
	/// Paired with UnAuthenticateRequest through the shared Delete operation.
	/// </summary>
	[PacketData("UnAuthenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.Delete)]
	public class UnAuthenticateResponse : ResponsePacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;
		[PacketDataMember(2)]
		public UnAuthenticateResult UnAuthResult;
		[PacketDataMember(3)]
		public UnAuthenticateReason Reason;
		[PacketDataMember(4)]
		public Guid AuthId;

		public Guid RequestUserId
		{
			get
			{
				// A response with no request attached, such as a logout started by the server,
				// reports Guid.Empty instead of reading a request.
				if (requestPacket == null || requestPacket.packetData == null)
					return Guid.Empty;
				return (requestPacket.packetData as UnAuthenticateRequest).UserId;
			}
		}
		
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			AuthId = Guid.Empty;
			UnAuthResult = UnAuthenticateResult.Success;
			Reason = UnAuthenticateReason.Error;
		}

		//it will be called when ResponsePacket doesn't respond to requestPacket. e.g) unauthentication by server
		public override void OnPostReceive(ResponsePacket response)
		{			
			base.OnPostReceive(response);
			// Acts only on a pushed logout: no request attached, no network error and a Success
			// result. A logout answering our own UnAuthenticateRequest skips this branch.
			if (requestPacket == null && response.errorCode == NetworkErrorCode.OK && UnAuthResult == UnAuthenticateResult.Success)
			{
				// The instance test skips the logout notice when there is no LoginManager.
				if (LoginManager.instance)
					LoginManager.instance.OnLoggedOut(UserId, AuthId, Reason);
			}
		}
	}

	//
	// Authenticate SNS
	//
	[PacketData("Authenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.SNS)]
	public class AuthenticateSNSRequest : RequestPacketData
	{
		//Guid UserId
		[PacketDataMember(1)]
		public Guid UserId;
		//string SnsType
		[PacketDataMember(2)]
		public string SnsType;
		//Dictionary<string, object> AuthValues
		[PacketDataMember(3)]
		public Dictionary<string, object> AuthValues;

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			SnsType = null;
			AuthValues = null;
		}

		//internal
		public static void Send(Guid userId, string snsType, Dictionary<string, object> authValues, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
            RequestPacket request = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(AuthenticateSNSRequest), onResponse);
			AuthenticateSNSRequest requestData = request.packetData as AuthenticateSNSRequest;
			requestData.UserId = userId;
			requestData.SnsType = snsType;
			requestData.AuthValues = authValues;
			ManagerBase<NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// The dummy link reports Connected and gives the request's own UserId as both the user and
		/// the connected user, leaving ConnectedDescription unset.
		/// </summary>
		public override ResponsePacket NewDummyResponse()
		{
            ResponsePacket response = base.NewDummyResponse();
			AuthenticateSNSResponse responseData = response.packetData as AuthenticateSNSResponse;
			responseData.UserId = UserId;
			responseData.ConnectedUserId = UserId;
			responseData.AuthResult = AuthenticateSNSResult.Connected;
			return response;
        }
	}

	[PacketData("Authenticate", (byte)BasePacketType.Authenticate, (byte)BasePacketOp.SNS)]
	public class AuthenticateSNSResponse : ResponsePacketData
	{
		//Guid UserId
		[PacketDataMember(1)]
		public Guid UserId;
		//AuthenticateSNSResult AuthResult
		[PacketDataMember(2)]
		public AuthenticateSNSResult AuthResult;
		//Guid ConnectedUserId
		[PacketDataMember(3)]
		public Guid ConnectedUserId;
		//string ConnectedDescription
		[PacketDataMember(4)]
		public string ConnectedDescription;

		/// <summary>
		/// AuthResult resets to Connected, the value the dummy response also reports.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			AuthResult = AuthenticateSNSResult.Connected;
			ConnectedUserId = Guid.Empty;
			ConnectedDescription = null;
		}

		/// <summary>
		/// Reads back the UserId of the AuthenticateSNSRequest this response answers.
		/// </summary>
		public Guid RequestUserId
		{
			get { return (requestPacket.packetData as AuthenticateSNSRequest).UserId; }
		}
	}
}
