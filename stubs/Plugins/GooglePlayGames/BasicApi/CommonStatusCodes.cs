// Stand-in for Google Play Games' GooglePlayGames.BasicApi.CommonStatusCodes: how a call to the
// Play Games services ended.
namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		Success,
		/// <summary>The call needs a signed-in player.</summary>
		SignInRequired,
		NetworkError,
		InternalError,
		Canceled,
	}
}
