/*
 * Character condition values, implicitly numbered Normal 0 through Waiting 4.
 */
namespace TORRILIO
{
	public enum CharacterStatus
	{
		Normal,
		Dead,
		Paralyzed,
		Stun,
		Waiting,
	}
}
