/*
 * Fetches a user by id. The reply carries a name, a map from SNS type to SNS id, a find result and
 * a last logout time. On an OK reply with Found, OnPostReceive copies the name onto the local
 * login user and registers each SNS account with that user. It then logs any error string and
 * notes a NotFound result. The placeholder reply reports NotFound with an empty id and no SNS
 * entries.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("FindUser", (byte)BasePacketType.FindUser, (byte)BasePacketOp.Data)]
    public class FindUserRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;

        public FindUserRequest()
        {

        }

		public static void Send(System.Guid userId, System.Action<RequestPacket, ResponsePacket> onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(FindUserRequest), onResponse);
			var pd = requestPacket.packetData as FindUserRequest;

  			pd.UserId = userId;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as FindUserResponse;
			pd.UserId = System.Guid.Empty;
			// userSnsInfo is created by its field initializer, so clearing it here needs no null
			// check.
			pd.userSnsInfo.Clear();
			pd.FindResult = FindUserResult.NotFound;
            return pk;
        }
    }

    [PacketDataAttribute("FindUser", (byte)BasePacketType.FindUser, (byte)BasePacketOp.Data)]
    public class FindUserResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.String UserName;
			[PacketDataMemberAttribute(3)]
			public System.Collections.Generic.Dictionary<System.String, System.String> userSnsInfo = new System.Collections.Generic.Dictionary<System.String, System.String>();
			[PacketDataMemberAttribute(4)]
			public FindUserResult FindResult;
			[PacketDataMemberAttribute(11)]
			public System.DateTime LastLogout;
		

        public FindUserResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			userSnsInfo.Clear();
			FindResult = FindUserResult.Found;
			LastLogout = System.DateTime.MinValue;
        }

        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);

			// The Found test reads res, the packet data of the response passed in, while the
			// values copied below come from this instance's own fields.
			var res = response.packetData as FindUserResponse;

			if (response.errorCode == NetworkErrorCode.OK && res.FindResult == FindUserResult.Found)
			{
				var loginUser = LoginManager.instance.GetUser(UserId);
				loginUser.userName = UserName;

				if (userSnsInfo != null)
				{
					// Each key is an SNS type and each value is an id. For example, one pair with
					// type "x" and id "42" adds the user returned by GetUser("42", "x").
					foreach (var pair in userSnsInfo)
					{
						var snsType = pair.Key;
						var snsId = pair.Value;

						var snsUser = NorneFen.SNS.SNSManager.instance.GetUser(snsId, snsType);
						loginUser.AddSnsUser(snsUser);
					}
				}
			}

			// This logging runs whatever the find result, so an error string is reported even when
			// nothing was copied.
			if (!string.IsNullOrEmpty(response.errorString))
			{
				LogMon.LogError(string.Format("FindUserResponse ErrorCode : {0} Error : {1}", response.errorCode, response.errorString));
			}

			if (res.FindResult == FindUserResult.NotFound)
			{
				LogMon.Log("FindUserResponse NotFound");
			}
        }
    }

}
