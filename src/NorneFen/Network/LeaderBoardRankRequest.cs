/*
 * Asks one leaderboard for the ranks of a given list of users. Send sets the board name and the
 * user id list. Each reply carries one user's score, extra scores and rank, plus an EndList flag.
 * The reply has no board field of its own, so it reaches back through requestPacket to expose the
 * board name it asked about.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("LeaderBoard_Rank", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Rank)]
    public class LeaderBoardRankRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(11)]
			public System.Collections.Generic.List<System.Guid> UserIds;
		

        public LeaderBoardRankRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			// Clear drops the list reference instead of emptying it, because Send stores the
			// caller's list as given.
			UserIds = null;
        }

		public static void Send(string boardName, System.Collections.Generic.List<System.Guid> userIds, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(LeaderBoardRankRequest), onResponse);
			var pd = requestPacket.packetData as LeaderBoardRankRequest;

  			pd.BoardName = boardName;
  			pd.UserIds = userIds;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

    }

    [PacketDataAttribute("LeaderBoard_Rank", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Rank)]
    public class LeaderBoardRankResponse : ResponsePacketData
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
		

        public LeaderBoardRankResponse()
        {

        }

		public LeaderBoardRankRequest requestPacketData
		{
			// Requires requestPacket to be set. The as-cast yields null when its data is another
			// request type.
			get { return requestPacket.packetData as LeaderBoardRankRequest; }
		}

		public string requestBoardName
		{
			// Returns an empty string when the request data is missing, so callers can key on it
			// without a null test.
			get { return requestPacketData == null ? string.Empty : requestPacketData.BoardName; }
		}
		

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			Score = 0;
			ExtraScores = null;
			Rank = 0;
			EndList = false;
        }
    }

}
