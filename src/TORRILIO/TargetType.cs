using System;

namespace TORRILIO
{
	/// <summary>
	/// The actors a skill may be used on: monsters, players and scene bosses (sceneBoss cleared
	/// keeps the skill off them).
	/// </summary>
	[Serializable]
	public class TargetType
	{
		public bool monster = true;
		public bool player = true;
		public bool sceneBoss = true;
	}
}
