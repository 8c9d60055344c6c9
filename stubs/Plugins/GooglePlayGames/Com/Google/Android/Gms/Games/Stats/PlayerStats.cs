// Stand-in for Google Play services' Com.Google.Android.Gms.Games.Stats.PlayerStats, as the Play
// Games plugin wraps the Java class: the statistics of a player that loadPlayerStats reads.
// There is no Java VM in this player, so none are ever read.
namespace Com.Google.Android.Gms.Games.Stats
{
	public class PlayerStats
	{
	}
}
