/*
 * Outcome codes whose tens digit splits them: 11 and 12 for hunting, 21 to 25 for PK.
 */
namespace TORRILIO
{
	public enum CombatResult
	{
		None = 0,
		Hunting = 11,
		Dead = 12,
		PKing = 21,
		PK_Win = 22,
		PK_Win_Portal = 23,
		PK_Lose = 24,
		PK_Lose_Portal = 25,
	}
}
