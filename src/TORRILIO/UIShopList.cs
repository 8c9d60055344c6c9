using System;
using NorneFen;

namespace TORRILIO
{
	/// <summary>
	/// The template list of a shop, whose items are UIShopListItem.
	/// </summary>
	public class UIShopList : UITemplateList
	{
		new public UIShopListItem FindListItem<T>(Predicate<T> predicate) where T : class, ITemplateBase
		{
			return base.FindListItem<T>(predicate) as UIShopListItem;
		}
	}
}
