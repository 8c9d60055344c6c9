using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Marker that has the string field edited as a localization key, the text shown being what
	/// LocalizationManager.Get gives for it.
	/// </summary>
	public class LocalizationAttribute : PropertyAttribute
	{
		public LocalizationAttribute()
		{
		}
	}
}
