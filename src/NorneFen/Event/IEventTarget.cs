namespace NorneFen.Event
{
	/// <summary>
	/// Marks an object that an event is thrown at.
	/// </summary>
	public interface IEventTarget
	{
	}
}
