/*
 * Submits a user's score and extra scores to a named leaderboard and receives a rank together with
 * the board and group names. Send copies the board, user, score and extra scores into a new
 * request and queues it. The placeholder reply echoes the board and user and reports rank 1.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("LeaderBoard_Update", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Update)]
    public class UpdateLeaderBoardRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(11)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(12)]
			public System.Double Score;
			[PacketDataMemberAttribute(13)]
			public System.Collections.Generic.List<System.Double> ExtraScores;
		

        public UpdateLeaderBoardRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			UserId = System.Guid.Empty;
			Score = 0;
			ExtraScores = null;
        }

		public static void Send(string boardName, System.Guid userId, double score, System.Collections.Generic.List<System.Double> extraScores, DataAccessLevel access, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(UpdateLeaderBoardRequest), onResponse);
			var pd = requestPacket.packetData as UpdateLeaderBoardRequest;

  			pd.BoardName = boardName;
  			pd.UserId = userId;
  			pd.Score = score;
  			// extraScores may be null, and Clear uses null as its reset value too.
  			pd.ExtraScores = extraScores;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as UpdateLeaderBoardResponse;
			pd.BoardName = this.BoardName;
			pd.UserId = this.UserId;
			// Rank 1 makes every placeholder submission look like the top entry, whatever the
			// score.
			pd.Rank = 1;
            return pk;
        }
    }

    [PacketDataAttribute("LeaderBoard_Update", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Update)]
    public class UpdateLeaderBoardResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			/// <summary>
			/// GroupName appears only in the reply: the request carries no group, and the
			/// placeholder leaves it as the base built it.
			/// </summary>
			[PacketDataMemberAttribute(2)]
			public System.String GroupName;
			[PacketDataMemberAttribute(11)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(12)]
			public System.Int32 Rank;
		

        public UpdateLeaderBoardResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			GroupName = System.String.Empty;
			UserId = System.Guid.Empty;
			// Rank 0 is the cleared value, distinct from the placeholder's 1.
			Rank = 0;
        }
    }

}
