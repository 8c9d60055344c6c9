/*
 * Attribute offering IAPManager.GetProductIds as its key choices.
 */
namespace NorneFen.IAP //@
{
	public class IAPProductAttribute : KeySelectionAttribute
	{
		public IAPProductAttribute()
			: base(typeof(NorneFen.IAP.IAPManager), "GetProductIds", false, true)
		{

		}
	}
}
