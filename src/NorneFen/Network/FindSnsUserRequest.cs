/*
 * Looks up a user on the server by an SNS account (type, id and extra values) or by a device id,
 * using one request type for both. SendSns and SendDevice each fill only their own fields of a new
 * request and queue it. When a reply arrives with OK and FindResult Found, OnPostReceive reads the
 * original request back through requestPacket. Depending on which fields that request carried, it
 * links the SNS user to the local login user and records the device id. The placeholder reply
 * reports NotFound with an empty id and name.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("FindSnsUser", (byte)BasePacketType.FindUser, (byte)BasePacketOp.SNS)]
    public class FindSnsUserRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String SnsType;
			[PacketDataMemberAttribute(2)]
			public System.String SnsId;
			[PacketDataMemberAttribute(3)]
			public System.Collections.Generic.Dictionary<System.String, System.Object> SnsValues;
			[PacketDataMemberAttribute(4)]
			public System.String DeviceId;

        public FindSnsUserRequest()
        {

        }

		public static void SendSns(string snsType, string snsId, System.Collections.Generic.Dictionary<System.String, System.Object> snsValues, System.Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(FindSnsUserRequest), onResponse);
			var pd = requestPacket.packetData as FindSnsUserRequest;

			// A null dictionary is replaced with an empty one, so SnsValues is never null when
			// sent from this path.
			if (snsValues == null)
			{
				snsValues = new System.Collections.Generic.Dictionary<string, object>();
			}

  			pd.SnsType = snsType;
  			pd.SnsId = snsId;
  			pd.SnsValues = snsValues;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

		public static void SendDevice(string deviceId, System.Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(FindSnsUserRequest), onResponse);
			var pd = requestPacket.packetData as FindSnsUserRequest;

			// Only DeviceId is set here. SnsType and SnsId keep whatever the new request holds,
			// and OnPostReceive adds an SNS user only when both are non-empty.
			pd.DeviceId = deviceId;

			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as FindSnsUserResponse;
			pd.UserId = System.Guid.Empty;
			pd.UserName = System.String.Empty;
			pd.FindResult = FindUserResult.NotFound;
            return pk;
        }
    }

    [PacketDataAttribute("FindSnsUser", (byte)BasePacketType.FindUser, (byte)BasePacketOp.SNS)]
    public class FindSnsUserResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.String UserName;
			[PacketDataMemberAttribute(3)]
			public FindUserResult FindResult;
			[PacketDataMemberAttribute(11)]
			public System.DateTime LastLogout;

		public FindSnsUserResponse()
		{

		}

		public FindSnsUserRequest request
		{
			// Null when the response has no request packet or when its data is another type.
			get { return requestPacket != null ? requestPacket.packetData as FindSnsUserRequest : null; }
		}
		
		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// Local state changes only on success with the user found, and only for the fields the
			// original request carried.
			if (response.errorCode == NetworkErrorCode.OK && FindResult == FindUserResult.Found)
			{
				var loginUser = LoginManager.instance.GetUser(UserId);
				var req = request;
				
				if (req != null)
				{
					if (!string.IsNullOrEmpty(req.SnsType) && !string.IsNullOrEmpty(req.SnsId))
					{
						// SNSManager.GetUser takes the id first and the type second, the reverse
						// of the request's field order.
						var snsUser = NorneFen.SNS.SNSManager.instance.GetUser(req.SnsId, req.SnsType);
						loginUser.AddSnsUser(snsUser);
					}

					if (!string.IsNullOrEmpty(req.DeviceId))
					{
						loginUser.lastDeviceId = req.DeviceId;
					}
				}
			}
		}
    }

}
