/*
 * Two modes, where Each is 0 and FixedCount is 1.
 */
namespace NorneFen.GDK
{
	public enum ItemDiceType
	{
		Each,
		FixedCount,
	}
}
