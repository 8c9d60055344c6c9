/*
 * Binds the library's enum-style event toggler to string event types.
 */
namespace TORRILIO
{
	public class EventToggler : NorneFen.Event.EventTogglerEnum< string >
	{
	}
}
