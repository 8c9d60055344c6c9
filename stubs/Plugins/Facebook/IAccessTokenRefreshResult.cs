// Stand-in for the Facebook SDK's Facebook.Unity.IAccessTokenRefreshResult: the answer to
// FB.Mobile.RefreshCurrentAccessToken.
namespace Facebook.Unity
{
	public interface IAccessTokenRefreshResult : IResult
	{
	}
}
