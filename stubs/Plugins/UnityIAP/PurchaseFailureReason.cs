// Stand-in for Unity IAP's UnityEngine.Purchasing.PurchaseFailureReason: why a purchase did not
// go through.
namespace UnityEngine.Purchasing
{
	public enum PurchaseFailureReason
	{
		/// <summary>The store cannot take payments on this device.</summary>
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		UserCancelled,
		Unknown,
	}
}
