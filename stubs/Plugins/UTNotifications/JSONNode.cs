// Stand-in for UTNotifications' UTNotifications.JSONNode: a parsed JSON value, as JSON.Parse
// gives it (the plugin reads the notifications' user data with it).
using Newtonsoft.Json.Linq;

namespace UTNotifications
{
	public class JSONNode
	{
		private readonly JToken mToken;

		private JSONNode(JToken token)
		{
			mToken = token;
		}

		/// <summary>Parses JSON text; malformed text throws.</summary>
		public static JSONNode Parse(string aJSON)
		{
			return new JSONNode(JToken.Parse(aJSON));
		}

		/// <summary>The value as JSON text.</summary>
		public override string ToString()
		{
			return mToken.ToString(Newtonsoft.Json.Formatting.None);
		}
	}
}
