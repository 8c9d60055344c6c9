/*
 * Timer contracts: play and complete notifications with lookup by name, a timer setter, a Timers
 * holder with delayed dirty marking, and a toggle controller.
 */
namespace NorneFen
{
	public interface ITimerContainer
	{
		bool timerValid { get; }

		void OnPlayTimer(Timer timer);
		void OnCompleteTimer(Timer timer);
		Timer GetTimer(string timerName);
	}

	public interface ITimerSetter
	{
		void SetTimer(Timer timer);
	}

	public interface ITimersContainer
	{
		Timers timers { get; }

		void MakeTimersDirty(float delay);
	}

	public interface IToggleController
	{
		bool Toggle(bool on, Toggler toggler);
	}
}
