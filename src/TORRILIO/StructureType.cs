/*
 * Structure codes grouped by tens: shops take 20 to 25, offices 60 and 61, crafting 70 and 71,
 * leaving gaps.
 */
namespace TORRILIO
{
	public enum StructureType
	{
		None = 0,
		Portal = 10,
		Shop_Equipment = 20,
		Shop_Etc = 21,
		Shop_House = 22,
		Shop_NPC = 23,
		Shop_Potion = 24,
		Shop_Cash = 25,
		EnchantItem = 30,
		IdentifyItem = 40,
		ItemStorage = 50,
		DungeonOffice = 60,
		SkillOffice = 61,
		CraftItem = 70,
		CraftEnchantScroll = 71,
		House = 80,
	}
}
