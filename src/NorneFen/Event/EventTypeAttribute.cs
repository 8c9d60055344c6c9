using UnityEngine;

namespace NorneFen.Event
{
	/// <summary>
	/// Marker that has the field edited as one of the event types of the event manager
	/// (EventManagerGeneric.GetEventTypes).
	/// </summary>
	public class EventTypeAttribute : PropertyAttribute
	{
		public EventTypeAttribute()
		{
		}
	}
}
