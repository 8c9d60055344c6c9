// Stand-in for Google Play Games' GooglePlayGames.BasicApi.Multiplayer.MatchDelegate: what
// PlayGamesClientConfiguration.Builder.WithMatchDelegate takes, called with a match the player
// accepted and whether the game should start it at once.
namespace GooglePlayGames.BasicApi.Multiplayer
{
	public delegate void MatchDelegate(TurnBasedMatch match, bool shouldAutoLaunch);
}
