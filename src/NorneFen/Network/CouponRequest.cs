/*
 * Sends a coupon request carrying a user id and coupon id: Send fills a new packet from
 * NetworkManager and sends it, and NewDummyResponse answers locally with the same user.
 */
using System;
using UnityEngine;

namespace NorneFen.Network
{
	[PacketData("Coupon", (byte)BasePacketType.Coupon, (byte)BasePacketOp.Data)]
	public class CouponRequest : RequestPacketData
	{
		[PacketDataMember(1)]
		public Guid UserId;	//유저 아이디
		[PacketDataMember(2)]
		public string CouponId;	//쿠폰 아이디

		public override void Clear()
		{
			base.Clear();
			UserId = Guid.Empty;
			CouponId = string.Empty;
		}

		public static void Send(Guid userId, string couponId, params Action<RequestPacket, ResponsePacket>[] onResponse)
		{
			RequestPacket request = ManagerBase<NetworkManager>.instance.NewRequestPacket(typeof(CouponRequest), onResponse);
			CouponRequest requestData = request.packetData as CouponRequest;
			requestData.UserId = userId;
			requestData.CouponId = couponId;
			ManagerBase<NetworkManager>.instance.SendRequest(request);
		}

		/// <summary>
		/// The dummy ignores CouponId: every coupon gets CouponType DummyCoupon and a Success
		/// result.
		/// </summary>
		public override ResponsePacket NewDummyResponse()
		{
			ResponsePacket response = base.NewDummyResponse();
			CouponResponse responseData = response.packetData as CouponResponse;
			responseData.UserId = UserId;
			responseData.CouponType = "DummyCoupon";
			responseData.Result = CouponResult.Success;
			return response;
		}
	}
}
