/*
 * Template instance with a settable room and callbacks for joining and leaving.
 */
using NorneFen;
using NorneFen.Network;

namespace NorneFen.GDK
{
	public interface IRoomMember : ITemplateInstanceBase
	{
		RoomBase room { get; set; }

		void OnJoinRoom(RoomBase room);
		void OnLeaveRoom(RoomBase room);
	}
}
