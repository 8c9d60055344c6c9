/*
 * Single-callback contract whose implementers respond when OnEnchant is called.
 */
namespace TORRILIO
{
	public interface IUIEnchantItemContainer
	{
		void OnEnchant();
	}
}
