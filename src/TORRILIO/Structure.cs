using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// The game's building: a GDK structure that can be clicked through its actor's resource or
	/// overhead UI; the click is handed on to the listeners of onClicked.
	/// </summary>
	public class Structure : NorneFen.GDK.Structure
	{
		public EventDelegates1<Structure> onClicked = new EventDelegates1<Structure>();

		public virtual void OnClicked()
		{
			onClicked.Invoke(this);
		}
	}
}
