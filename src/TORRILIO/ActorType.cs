/*
 * Actor categories numbered None 0 to Pet 5; Max is 6, one past the last.
 */
namespace TORRILIO
{
	public enum ActorType
	{
		None,
		Player,
		Monster,
		Item,
		Structure,
		Pet,

		Max,
	}
}
