// Stand-in for Unity IAP's UnityEngine.Purchasing.StandardPurchasingModule: the module of the
// device's own store. Billing is not part of this player: the store knows the declared products
// but takes no payment, so every purchase fails with PurchasingUnavailable. Only a test may let a
// purchase through, with TestApprovePurchase, which the game's code never calls.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule
	{
		private static StandardPurchasingModule sInstance;

		private readonly HashSet<string> mApprovedPurchases = new HashSet<string>();

		private StandardPurchasingModule()
		{
		}

		public static StandardPurchasingModule Instance()
		{
			if (sInstance == null)
				sInstance = new StandardPurchasingModule();
			return sInstance;
		}

		/// <summary>
		/// For tests only: the next purchase of the product that the game starts goes through as
		/// if the player had paid, and reaches IStoreListener.ProcessPurchase.
		/// </summary>
		public static void TestApprovePurchase(string productId)
		{
			Instance().mApprovedPurchases.Add(productId);
		}

		/// <summary>Takes the test's approval for a purchase of the product, if there is one.</summary>
		internal bool TakeApproval(string productId)
		{
			return mApprovedPurchases.Remove(productId);
		}
	}
}
