/*
 * Dungeon office factor codes 1 to 8; Max is 9, one past HotTimeScroll.
 */
namespace TORRILIO
{
	public enum DungeonOfficeFactor
	{
		None = 0,
		MimicTime = 1,
		BossPoint = 2,
		MonsterHP = 3,
		DropEquipment = 4,
		DropAccessory = 5,
		GoldRank = 6,		
		HotTimeGold = 7,
		HotTimeScroll = 8,
		Max = 9,
	}
}
