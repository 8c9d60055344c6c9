/*
 * Room data keys are 1 to 8, 11, 15 and 16, leaving gaps at 9 to 10 and 12 to 14. Request results
 * are 0 and 1.
 */
namespace NorneFen.Network
{
	public enum RoomNetworkData
	{
		Result = 1,
		RoomTemplateId = 2,
		RoomInstanceId = 3,
		MemberType = 4,
		MemberTemplateId = 5,
		MemberInstanceId = 6,
		RoomUserCount = 7,
		RoomCondition = 8,
		JoinTime = 11,
		Data = 15,
		DataType = 16,
	}

	public enum RoomRequestResult
	{
		Success,
		Failed,
	}
}
