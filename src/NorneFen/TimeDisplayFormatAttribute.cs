using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Offers the names of the time display formats from TimerManager.GetTimeDisplayFormats.
	/// </summary>
	public class TimeDisplayFormatAttribute : KeySelectionAttribute
	{
		public TimeDisplayFormatAttribute() : base(typeof(TimerManager), "GetTimeDisplayFormats", false, true)
		{
		}
	}
}
