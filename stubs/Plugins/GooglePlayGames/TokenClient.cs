// Stand-in for Google Play Games' GooglePlayGames.TokenClient: what fetches the signed-in
// player's tokens. No player signs in here, so none is ever made.
namespace GooglePlayGames
{
	public interface TokenClient
	{
	}
}
