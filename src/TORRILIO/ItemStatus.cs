/*
 * Item state values, implicitly numbered Normal 0 through Opened 7.
 */
namespace TORRILIO
{
	public enum ItemStatus
	{
		Normal,
		Sold,
		Dropped,
		EnchantFailed,
		Stacked,
		Identified,	
		Consumed,
		Opened,
	}
}
