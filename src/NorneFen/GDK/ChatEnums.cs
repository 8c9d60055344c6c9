/*
 * Chat enter results count up from 0, while packet ops are fixed at 1 to 4.
 */
namespace NorneFen.GDK
{
	public enum ChatEnterResult
	{
		Success,
		ChannelFull,
		IncorrectPassword,
		Fail,
	}

	public enum ChatPacketOp
	{
		Message = 1,
		Enter = 2,
		Leave = 3,
		Channel = 4,
	}
}
