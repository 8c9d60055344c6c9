// Stand-in for Unity's UnityEngine.Event: the GUI event being handled. No one types or clicks on
// this player, so the current event is a plain layout pass unless the start or a test sets one
// (a key press, for example).
namespace UnityEngine
{
	public sealed class Event
	{
		static Event sCurrent;

		/// <summary>The event being handled: a layout pass unless one has been set.</summary>
		public static Event current
		{
			get
			{
				if (sCurrent == null)
					sCurrent = new Event { type = EventType.Layout };
				return sCurrent;
			}
			set { sCurrent = value; }
		}

		public EventType type { get; set; }

		public KeyCode keyCode { get; set; }

		/// <summary>Whether this is a keyboard event.</summary>
		public bool isKey
		{
			get { return type == EventType.KeyDown || type == EventType.KeyUp; }
		}
	}
}
