using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Marker that has a long field of DateTime ticks edited as a date and time.
	/// </summary>
	public class DateTimeAttribute : PropertyAttribute
	{
		public DateTimeAttribute()
		{
		}
	}
}
