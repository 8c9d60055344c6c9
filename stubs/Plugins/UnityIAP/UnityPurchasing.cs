// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing: sets up the store with the
// declared products and tells the listener at once how it went.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>
		/// The store lists every declared product (with no price of its own, which the store has
		/// not got) and the listener gets OnInitialized; with no product declared it gets
		/// OnInitializeFailed(NoProductsAvailable).
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}

			LocalStore store = new LocalStore(listener, builder.module, builder.products);
			listener.OnInitialized(store, store);
		}
	}
}
