using System;

namespace TORRILIO
{
	/// <summary>
	/// The actors a skill may be used on: monsters, players, and whether scene bosses are left
	/// out (sceneBoss set keeps the skill off them).
	/// </summary>
	[Serializable]
	public class TargetType
	{
		public bool monster = true;
		public bool player = true;
		public bool sceneBoss = false;
	}
}
