// Stand-in for Google Play Games' GooglePlayGames.BasicApi.Multiplayer.TurnBasedMatch: a
// turn-based match handed to the configuration's MatchDelegate. No player signs in here, so no
// match is ever made.
namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class TurnBasedMatch
	{
	}
}
