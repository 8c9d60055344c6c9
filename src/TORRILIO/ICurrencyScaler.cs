/*
 * Exposes a currency count scale and a delta as read-only floats.
 */
namespace TORRILIO
{
	public interface ICurrencyScaler
	{
		float currencyCountScale { get; }
		float currencyCountDelta { get; }
	}
}
