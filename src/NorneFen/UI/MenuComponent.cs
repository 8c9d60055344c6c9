using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// One menu panel that a UIMenu shows, one at a time.
	/// </summary>
	public class MenuComponent : DataContainer
	{
	}
}
