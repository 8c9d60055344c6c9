/*
 * Shop kinds Equipment 1 to Cash 6, in the same order as StructureType's Shop_ entries.
 */
namespace TORRILIO
{
	public enum ItemShop
	{
		None = 0,
		Equipment,
		Etc,
		House,
		NPC,
		Potion,
		Cash,
	}
}
