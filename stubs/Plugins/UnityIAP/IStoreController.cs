// Stand-in for Unity IAP's UnityEngine.Purchasing.IStoreController: the store once set up: its
// products, buying one, and confirming a purchase left pending.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }

		void InitiatePurchase(string productId);

		void ConfirmPendingPurchase(Product product);
	}
}
