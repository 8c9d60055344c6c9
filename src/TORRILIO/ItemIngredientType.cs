/*
 * Ingredient kinds 1 to 4 after None; Max is 5, one past DollScroll.
 */
namespace TORRILIO
{
	public enum ItemIngredientType
	{
		None = 0,
		Scroll,
		Optional,
		DollPart,
		DollScroll,
		Max,
	}
}
