using UnityEngine;

namespace NorneFen.FX
{
	/// <summary>
	/// Marker that has the string field edited as the name of one of SoundManager's sound types.
	/// Not SoundManager.SoundType, which is the sound type's data.
	/// </summary>
	public class SoundTypeAttribute : PropertyAttribute
	{
		public SoundTypeAttribute()
		{
		}
	}
}
