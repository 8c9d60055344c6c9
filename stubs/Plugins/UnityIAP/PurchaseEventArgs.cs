// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseEventArgs: what
// IStoreListener.ProcessPurchase gets: the product just bought.
namespace UnityEngine.Purchasing
{
	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
