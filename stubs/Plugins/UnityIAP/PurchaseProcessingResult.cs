// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseProcessingResult: what the game tells
// the store after ProcessPurchase: done with the purchase, or still working on it (the store then
// keeps it pending until ConfirmPendingPurchase).
namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}
}
