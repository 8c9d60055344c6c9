
/*
 * Product types are numbered 0 to 2. An observer is told of a purchase, answering with bool, or of
 * a failure along with its reason.
 */
namespace NorneFen.IAP
{
    public enum IAPProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    public interface IIAPProductObserver
    {
        bool OnPurchaseProduct(IAPProduct product, IAPTransaction transaction);
        void OnPurchaseFailed(IAPProduct product, string failureReason);
    }
}
