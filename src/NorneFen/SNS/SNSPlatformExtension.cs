/*
 * Extension methods that turn ISNSPlatformBase state flags into guard checks for login, logout,
 * authentication and unauthentication. Every guard requires initialization and no operation in
 * progress. Login and authenticate also need the not-yet state, while logout and unauthenticate
 * need the done state. Two helpers mark the platform initialized after an error-free result and
 * attach a new platform-specific data object to a user.
 */
namespace NorneFen.SNS
{
	public static class SNSPlatformExtension
	{
		public static bool IsProcessing( this ISNSPlatformBase platform )
		{
			if ( platform.isLoggingIn
				|| platform.isAuthenticating
				|| platform.isPreparingAuthValues )
				return true;

			return false;
		}

		public static bool CanLogin(this ISNSPlatformBase platform)
		{
			if ( platform.isLoggedIn 
				|| platform.isProcessing
				|| !platform.isInitialized )
				return false;

			return true;
		}

		public static bool CanLogout(this ISNSPlatformBase platform)
		{
			if (!platform.isInitialized
				|| platform.isProcessing
				|| !platform.isLoggedIn)
				return false;

			return true;
		}

		public static bool CanAuthenticate( this ISNSPlatformBase platform )
		{
			if ( !platform.isInitialized
				|| platform.isProcessing
				|| platform.isAuthenticated )
				return false;

			return true;
		}

		public static bool CanUnauthenticate(this ISNSPlatformBase platform)
		{
			if (!platform.isInitialized
				|| platform.isProcessing
				|| !platform.isAuthenticated)
				return false;

			return true;
		}

		public static void OnResultInitialize( this ISNSPlatformBase platform, string error )
		{
			// A null or empty error counts as success; an error leaves the flag as it was, and
			// nothing here resets it.
			if ( string.IsNullOrEmpty(error) )
			{
				platform.isInitialized = true;
			}
		}

		public static void InitSNSUser( this ISNSPlatformBase platform, SNSUser snsUser )
		{
			snsUser.snsPlatform = platform;
			// userDataType needs a parameterless constructor and must implement
			// ISNSUserPlatformData; otherwise the cast yields null and the next line fails.
			snsUser.platformData = System.Activator.CreateInstance( platform.userDataType ) as ISNSUserPlatformData;
			snsUser.platformData.snsUser = snsUser;
		}
	}
}
