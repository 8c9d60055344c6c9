// Stand-in for Unity's UnityEngine.Event: the GUI event being handled. The player's GUI pass
// (ImmediateGUI) sets it: a repaint, or the Return key going down when a typed edit ends; outside
// the pass it is a plain layout pass unless the start or a test sets one.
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
