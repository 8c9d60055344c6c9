// Stand-in for Google Play Games' GooglePlayGames.BasicApi.PlayerStats: the statistics the
// services keep about the signed-in player. No player signs in here, so none are ever read.
namespace GooglePlayGames.BasicApi
{
	public class PlayerStats
	{
	}
}
