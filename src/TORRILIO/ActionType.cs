/*
 * Actions numbered 0 to 7, then Equipped 100, Dropping 101, Dropped 102.
 */
namespace TORRILIO
{
	public enum ActionType
	{
		Idle,
		Move,
		Attack,
		Dead,
		Paralyzed,
		Teleport,
		Skill,
		Stun,

		Equipped = 100,
		Dropping,
		Dropped,
	}
}
