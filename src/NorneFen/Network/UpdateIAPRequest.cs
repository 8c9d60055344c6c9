/*
 * Reports one in-app purchase to the server with its purchase id, product id, price string,
 * receipt and transaction id, and receives a result for it. The request is flagged for automatic
 * resend. The placeholder reply confirms the purchase and echoes the purchase and product ids.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("UpdateIAP", (byte)BasePacketType.IAP, (byte)BasePacketOp.Update)]
    public class UpdateIAPRequest : RequestPacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String PurcahseId;
			[PacketDataMemberAttribute(2)]
			public System.String ProductId;
			[PacketDataMemberAttribute(3)]
			public System.String PriceString;
			[PacketDataMemberAttribute(4)]
			public System.String Receipt;
			[PacketDataMemberAttribute(5)]
			public System.String TransactionId;
		

        public UpdateIAPRequest()
        {

        }

		public override bool autoResend
		{
			get
			{
				// Resend is enabled here, as it is for IAPHistoryRequest.
				return true;
			}
		}

		public override void Clear()
		{
            base.Clear();
			PurcahseId = null;
			ProductId = null;
			PriceString = null;
			Receipt = null;
        }

		public static void Send(string purcahseId, string productId, string priceString, string receipt, string transactionId, params System.Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			var requestPacket = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(UpdateIAPRequest), onResponse);
			var pd = requestPacket.packetData as UpdateIAPRequest;

  			// Arguments are copied as given with no validation, so null or empty values go out
  			// unchanged.
  			pd.PurcahseId = purcahseId;
  			pd.ProductId = productId;
  			pd.PriceString = priceString;
  			pd.Receipt = receipt;
  			pd.TransactionId = transactionId;
  			
			ManagerBase<NetworkManager>.instance.SendRequest(requestPacket);
		}

        public override ResponsePacket NewDummyResponse()
        {
            var pk = base.NewDummyResponse();
			var pd = pk.packetData as UpdateIAPResponse;
			pd.PurcahseId = this.PurcahseId;
			// The placeholder always answers Confirmed, whatever the receipt holds, since nothing
			// is checked here.
			pd.Result = IAPResult.Confirmed;
			pd.ProductId = this.ProductId;
            return pk;
        }
    }

    [PacketDataAttribute("UpdateIAP", (byte)BasePacketType.IAP, (byte)BasePacketOp.Update)]
    public class UpdateIAPResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.String PurcahseId;
			[PacketDataMemberAttribute(2)]
			public IAPResult Result;
			[PacketDataMemberAttribute(3)]
			public System.String ProductId;
		

        public UpdateIAPResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			PurcahseId = null;
			// Confirmed is also the cleared default of Result.
			Result = IAPResult.Confirmed;
			ProductId = null;
        }
    }

}
