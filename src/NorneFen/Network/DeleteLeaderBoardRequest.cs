/*
 * Defines the request and reply packets for a delete operation on a leaderboard, keyed by board
 * name and user id. Both classes carry the same packet name, type and op. Send fills a fresh
 * request from the network manager with both keys and queues it. NewDummyResponse builds a
 * placeholder reply that echoes those same keys back.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("LeaderBoard_Delete", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Delete)]
    public class DeleteLeaderBoardRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(11)]
			public System.Guid UserId;
		

        public DeleteLeaderBoardRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			UserId = System.Guid.Empty;
        }

		/// <summary>
		/// The params array lets callers attach zero or more callbacks, and all of them are handed
		/// to NewRequestPacket.
		/// </summary>
		public static void Send(string boardName, System.Guid userId, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(DeleteLeaderBoardRequest), onResponse);
			var pd = requestPacket.packetData as DeleteLeaderBoardRequest;

  			pd.BoardName = boardName;
  			pd.UserId = userId;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            // The base builds the reply packet, and the as-cast expects its data to be a
            // DeleteLeaderBoardResponse.
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as DeleteLeaderBoardResponse;
			pd.BoardName = this.BoardName;
			pd.UserId = this.UserId;
            return pk;
        }
    }

    [PacketDataAttribute("LeaderBoard_Delete", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Delete)]
    public class DeleteLeaderBoardResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(11)]
			public System.Guid UserId;
		

        public DeleteLeaderBoardResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			UserId = System.Guid.Empty;
        }
    }

}
