/*
 * Currency codes with gaps; Max is 21, one past CustomItem 20, not a count.
 */
namespace TORRILIO
{
	public enum CurrencyType
	{
		None = 0,
		Gold = 1,
		CC = 2,
		Money = 3,
		IAP = 10,
		CustomItem = 20,
		Max = 21,
	}
}
