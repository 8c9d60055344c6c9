/*
 * Requests a user's in-app purchase history and receives it as four lists: purchase times, product
 * ids, purchase ids and transaction ids. The request is flagged for automatic resend. Its
 * placeholder reply only echoes the user id and leaves the lists as the base built them. On
 * receipt, nothing runs beyond the base class.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("IAPHistory", (byte)BasePacketType.IAP, (byte)BasePacketOp.Data)]
    public class IAPHistoryRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
		

        public IAPHistoryRequest()
        {

        }

		/// <summary>
		/// Returning true asks the network layer to resend this request automatically; when a
		/// resend happens is decided there.
		/// </summary>
		public override bool autoResend
		{
			get
			{
				return true;
			}
		}

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
        }

		public static void Send(System.Guid userId, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(IAPHistoryRequest), onResponse);
			var pd = requestPacket.packetData as IAPHistoryRequest;

  			pd.UserId = userId;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as IAPHistoryResponse;
			// Echoing UserId lets callbacks tell whose history the placeholder describes.
			pd.UserId = UserId;
            return pk;
        }
    }

    [PacketDataAttribute("IAPHistory", (byte)BasePacketType.IAP, (byte)BasePacketOp.Data)]
    public class IAPHistoryResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.Collections.Generic.List<System.DateTime> UtcTimes = new System.Collections.Generic.List<System.DateTime>();
			[PacketDataMemberAttribute(3)]
			public System.Collections.Generic.List<System.String> ProductIds = new System.Collections.Generic.List<System.String>();
			[PacketDataMemberAttribute(4)]
			public System.Collections.Generic.List<System.String> PurchaseIds = new System.Collections.Generic.List<System.String>();
			[PacketDataMemberAttribute(5)]
			public System.Collections.Generic.List<System.String> TransactionId = new System.Collections.Generic.List<System.String>();
		

        public IAPHistoryResponse()
        {

        }

		/// <summary>
		/// The lists are emptied in place rather than replaced, so they stay non-null after Clear.
		/// </summary>
		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			UtcTimes.Clear();
			ProductIds.Clear();
			PurchaseIds.Clear();
			TransactionId.Clear();
        }
    }

}
