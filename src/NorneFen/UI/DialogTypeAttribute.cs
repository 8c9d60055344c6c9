using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Marker that has the string field edited as the name of a dialog that DialogManager opens.
	/// </summary>
	public class DialogTypeAttribute : PropertyAttribute
	{
		public DialogTypeAttribute()
		{
		}
	}
}
