/*
 * Ticket kinds Entrance 1, Monster 2 and PK 3, with None at 0.
 */
using TORRILIO;

namespace TORRILIO
{
	public enum TicketType
	{
		None = 0,
		Entrance = 1,
		Monster = 2,
		PK = 3,
	}
}
