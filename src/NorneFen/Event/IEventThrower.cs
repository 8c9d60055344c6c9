namespace NorneFen.Event
{
	/// <summary>
	/// Marks an object that throws events; handlers may listen to one thrower only.
	/// </summary>
	public interface IEventThrower
	{
	}
}
