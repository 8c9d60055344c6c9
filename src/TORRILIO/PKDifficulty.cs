/*
 * Difficulty levels Easy 1 to Hard 3, with None at 0.
 */
namespace TORRILIO
{
	public enum PKDifficulty
	{
		None,
		Easy,
		Normal,
		Hard,
	}
}
