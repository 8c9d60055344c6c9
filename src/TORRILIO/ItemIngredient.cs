/*
 * Reports the item as an enchant scroll exactly when its ingredient type is Scroll.
 */
using NorneFen;

namespace TORRILIO
{
	public class ItemIngredient : Item
	{
		#region : Field, Property :

		public override bool isEnchantScroll
		{
			get { return ingredientInfo.ingredientType == ItemIngredientType.Scroll; }
		}

		#endregion
	}
}
