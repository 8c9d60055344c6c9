// Stand-in for Unity IAP's UnityEngine.Purchasing.IExtensionProvider: the calls that only one
// store has (IAppleExtensions...).
namespace UnityEngine.Purchasing
{
	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}
