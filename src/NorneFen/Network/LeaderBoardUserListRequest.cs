/*
 * Pages through a leaderboard within a group name: Send asks for UserCount entries starting at
 * StartRank. Each reply carries one entry (user id, score, extra scores and rank) with an EndList
 * flag. The reply has no board or group fields, so it looks both up through its request packet.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("LeaderBoard_UserList", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.List)]
    public class LeaderBoardUserListRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(2)]
			public System.String GroupName;
			[PacketDataMemberAttribute(11)]
			public System.Int32 StartRank;
			[PacketDataMemberAttribute(12)]
			public System.Int32 UserCount;
		

        public LeaderBoardUserListRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			GroupName = System.String.Empty;
			StartRank = 0;
			UserCount = 0;
        }

		/// <summary>
		/// startRank and userCount are copied as given, with no range check here.
		/// </summary>
		public static void Send(string boardName, string groupName, int startRank, int userCount, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(LeaderBoardUserListRequest), onResponse);
			var pd = requestPacket.packetData as LeaderBoardUserListRequest;

  			pd.BoardName = boardName;
  			pd.GroupName = groupName;
  			pd.StartRank = startRank;
  			pd.UserCount = userCount;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

    }

    [PacketDataAttribute("LeaderBoard_UserList", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.List)]
    public class LeaderBoardUserListResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(11)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(12)]
			public System.Double Score;
			[PacketDataMemberAttribute(13)]
			public System.Collections.Generic.List<System.Double> ExtraScores;
			[PacketDataMemberAttribute(14)]
			public System.Int32 Rank;
			[PacketDataMemberAttribute(21)]
			public System.Boolean EndList;
		

        public LeaderBoardUserListResponse()
        {

        }

		public LeaderBoardUserListRequest requestPacketData
		{
			// Requires requestPacket to be set. It yields null if the data is not a
			// LeaderBoardUserListRequest, and the two name properties below turn that null into
			// empty strings.
			get { return requestPacket.packetData as LeaderBoardUserListRequest; }
		}

		public string requestBoardName
		{
			get { return requestPacketData == null ? string.Empty : requestPacketData.BoardName; }
		}
		
		public string requestGroupName
		{
			get { return requestPacketData == null ? string.Empty : requestPacketData.GroupName; }
		}

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			Score = 0;
			// ExtraScores resets to null, not to an empty list, so readers must handle a null
			// list.
			ExtraScores = null;
			Rank = 0;
			EndList = false;
        }
    }

}
