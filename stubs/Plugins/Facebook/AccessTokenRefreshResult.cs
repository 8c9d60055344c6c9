// Stand-in for the Facebook SDK's answer to an access token refresh (behind
// IAccessTokenRefreshResult).
namespace Facebook.Unity
{
	internal class AccessTokenRefreshResult : IAccessTokenRefreshResult
	{
		public AccessTokenRefreshResult(string error)
		{
			Error = error;
			RawResult = string.Empty;
		}

		public string Error { get; private set; }

		public bool Cancelled { get { return false; } }

		public string RawResult { get; private set; }
	}
}
