// Stand-in for the Facebook SDK's Facebook.Unity.FB: the calls to Facebook. Sign-in is not part
// of this player: nobody is logged in, so there is no access token and each call answers at once
// that it needs one.
namespace Facebook.Unity
{
	public static class FB
	{
		/// <summary>The calls that only the mobile SDK has.</summary>
		public static class Mobile
		{
			/// <summary>Asks for a fresh access token; the callback gets an error, as nobody is logged in.</summary>
			public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
			{
				if (callback != null)
					callback(new AccessTokenRefreshResult("Not logged in: there is no access token to refresh"));
			}
		}
	}
}
