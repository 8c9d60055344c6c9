/*
 * A KeySelectionAttribute preset bound to IAPManager and its GetCategories member.
 */
using UnityEngine;

namespace NorneFen.IAP
{
	public class IAPCategoryAttribute : KeySelectionAttribute
	{
		public IAPCategoryAttribute() : base(typeof(IAPManager), "GetCategories", false, true) {}
	}
}
