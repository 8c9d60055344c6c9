/*
 * Receives the server's coupon reply and passes the user id, coupon type and result to the coupon
 * manager after the base class has processed the packet. The reply goes nowhere if no coupon
 * manager instance exists. Clear resets the fields to an empty id and type, with Success as the
 * result.
 */
namespace NorneFen.Network
{
    using System;
    using UnityEngine;
    using NorneFen.Network;


    [PacketDataAttribute("Coupon", (byte)BasePacketType.Coupon, (byte)BasePacketOp.Data)]
    public class CouponResponse : ResponsePacketData
    {
        			[PacketDataMemberAttribute(1)]
			public System.Guid UserId;
			[PacketDataMemberAttribute(2)]
			public System.String CouponType;
			[PacketDataMemberAttribute(3)]
			public CouponResult Result;
		

        public CouponResponse()
        {

        }

		public override void Clear()
		{
            base.Clear();
			UserId = System.Guid.Empty;
			CouponType = System.String.Empty;
			Result = CouponResult.Success;
        }

        public override void OnPostReceive(ResponsePacket response)
        {
            base.OnPostReceive(response);
			// If there is no manager instance, the reply is dropped without any log.
			if (CouponManager.instance)
			{
				CouponManager.instance.OnResponseCoupon(UserId, CouponType, Result);
			}
        }
    }

}
