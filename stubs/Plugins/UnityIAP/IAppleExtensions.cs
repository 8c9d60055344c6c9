// Stand-in for Unity IAP's UnityEngine.Purchasing.IAppleExtensions: the App Store's own calls.
namespace UnityEngine.Purchasing
{
	public interface IAppleExtensions : IStoreExtension
	{
		/// <summary>Asks the store to deliver again what the player bought before.</summary>
		void RestoreTransactions(System.Action<bool> callback);
	}
}
