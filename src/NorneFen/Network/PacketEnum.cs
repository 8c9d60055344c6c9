/*
 * Numeric vocabularies for packets: system and base operations, packet types, packet data keys,
 * and result codes for authentication, coupons, user lookup and IAP.
 */
namespace NorneFen.Network
{
	public enum SystemOperation
	{
		ClearDatabase = 1,
	}

	public enum BasePacketOp
	{
		Data = 1,
		Update = 2,
		Delete = 3,
		Info = 4,
		List = 5,
		Detail = 6,
		Message = 7,
		SNS = 11,
		Join = 12,
		Leave = 13,
		Relay = 14,
		Rank = 15,
		Result = 21,
		Log = 31,
		Find = 32,
		Report = 33,
		Max = 128,
	}

	/// <summary>
	/// Type codes run from 200 to 232 with gaps, plus Error at 0. All of them fit in a byte, as the
	/// (byte) cast in ITemplateInstance.cs requires.
	/// </summary>
	public enum BasePacketType
	{
		System = 200,
		UserData = 201,
		Template = 205,
		TemplateInstance = 206,
		TInstanceSubData = 207,
		Room = 208,
		Notice = 211,
		Mail = 212,
		LeaderBoard = 213,
		SNS = 214,
		IAP = 215,
		Coupon = 216,
		Chat = 217,
		P2P = 221,
		Authenticate = 231,
		FindUser = 232,
		Error = 0,
	}

	/// <summary>
	/// Keys count down from 255 to 249, at the top of the byte range.
	/// </summary>
	public enum PacketData
	{
		PacketType = 255,
		PacketOp = 254,
		PacketId = 253,
		Error = 252,
		IsLastPacket = 251,
		ErrorCode = 250,
		Time = 249,
	}

	public enum AuthenticateResult
	{
		Authenticated,
		UnAuthenticated,
		Created,
	}

	public enum AuthenticateSNSResult
	{
		Connected,
		AlreadyConnected,
		Failed,
		NotMatched,
	}

	/// <summary>
	/// Reasons 0 to 4 are explicit, while None sits apart at 100.
	/// </summary>
	public enum UnAuthenticateReason
	{
		Error = 0,
		LoginFromOther = 1,
		BlockedUser = 2,
		PacketLimitExceed = 3,
		TimeMismatch = 4,
		None = 100,
	}

	public enum UnAuthenticateResult
	{
		Success,
		Failure,
	}

	public enum CouponResult
	{
		Success,
		AlreadyReceivedID,
		AlreadyReceivedType,
		InvalidCoupon,
	}

	public enum EvaluationOrder
	{
		Time,
		Descent,
		Ascent,
		Max,
	}

	public enum FindUserResult
	{
		Found,
		NotFound,
	}

	public enum IAPResult
	{
		Confirmed,
		UnConfirmed,
	}
}
