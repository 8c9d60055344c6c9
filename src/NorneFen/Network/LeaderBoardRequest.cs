/*
 * Fetches the settings of one leaderboard by name: whether it has groups, whether it runs over a
 * period, and its open and expiry times. Send queues a request carrying only the board name. The
 * placeholder reply echoes that name and leaves the other fields as the base produced them. On
 * receipt, nothing runs beyond the base class.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("LeaderBoard_Data", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Data)]
    public class LeaderBoardRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
		

        public LeaderBoardRequest()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
        }

		public static void Send(string boardName, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(LeaderBoardRequest), onResponse);
			var pd = requestPacket.packetData as LeaderBoardRequest;

  			pd.BoardName = boardName;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as LeaderBoardResponse;
			// Only the board name is echoed; the flags and times are not filled in.
			pd.BoardName = this.BoardName;
			return pk;
        }
    }

    [PacketDataAttribute("LeaderBoard_Data", (byte)BasePacketType.LeaderBoard, (byte)BasePacketOp.Data)]
    public class LeaderBoardResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String BoardName;
			[PacketDataMemberAttribute(11)]
			public System.Boolean HasGroup;
			[PacketDataMemberAttribute(12)]
			public System.Boolean HasPeriod;
			[PacketDataMemberAttribute(13)]
			public System.DateTime OpenTime;
			[PacketDataMemberAttribute(14)]
			public System.DateTime ExpiryTime;
		

        public LeaderBoardResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			BoardName = System.String.Empty;
			HasGroup = false;
			HasPeriod = false;
			// Both times reset to DateTime.MinValue, and NewDummyResponse here does not assign
			// them.
			OpenTime = System.DateTime.MinValue;
			ExpiryTime = System.DateTime.MinValue;
        }

        /// <summary>
        /// Overrides only to call the base; this class does not store the board settings anywhere.
        /// </summary>
        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);
        }
    }

}
