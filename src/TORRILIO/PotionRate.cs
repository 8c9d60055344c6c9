/*
 * Three potion levels, numbered Low 0, Medium 1, High 2.
 */
namespace TORRILIO
{
	public enum PotionRate
	{
		Low,
		Medium,
		High,
	}
}
