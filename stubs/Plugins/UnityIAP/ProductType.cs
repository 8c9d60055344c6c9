// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductType: whether a product is used up,
// kept, or renewed.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription,
	}
}
