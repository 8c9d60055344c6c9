/*
 * Attribute offering IAPManager.GetModules as its key choices.
 */
namespace NorneFen.IAP //@
{
	public class IAPModuleAttribute : KeySelectionAttribute
	{
		public IAPModuleAttribute()
			: base(typeof(NorneFen.IAP.IAPManager), "GetModules", false, true)
		{

		}
	}
}
