/*
 * Bag kinds 1 to 4 after None; Max is 5, one past TrashBag.
 */
namespace TORRILIO
{
	public enum ItemBagType
	{
		None,
		ItemInventory,
		HuntingBag,
		Storage,
		TrashBag,
		Max,
	}
}
