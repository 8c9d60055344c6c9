/*
 * Item kinds numbered Common 0, Equipment 1, Usable 2, Skill 3.
 */
namespace TORRILIO
{
	public enum ItemType
	{
		Common,
		Equipment,
		Usable,
		Skill,
	}
}
