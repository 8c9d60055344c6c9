/*
 * Usable item codes grouped by tens: potions 10 and 11, then 20, 21 and 30; Etc is 100.
 */
namespace TORRILIO
{
	public enum UsableItemType
	{
		None = 0,
		HPPotion = 10,
		MPPotion = 11,
		OracleEye = 20,
		PKDefense = 21,
		FreeEntrance = 30,
		Etc = 100,
	}
}
