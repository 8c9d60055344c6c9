// Stand-in for Unity IAP's UnityEngine.Purchasing.IStoreExtension: what the calls that only one
// store has share, so that IExtensionProvider.GetExtension can give them.
namespace UnityEngine.Purchasing
{
	public interface IStoreExtension
	{
	}
}
