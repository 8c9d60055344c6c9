// Stand-in for Google Play Games' GooglePlayGames.BasicApi.PlayGamesClientConfiguration: the
// options PlayGamesPlatform.InitializeInstance takes, made with its Builder.
using System.Collections.Generic;
using GooglePlayGames.BasicApi.Multiplayer;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		/// <summary>
		/// The plugin exposes these options as public properties; this stub keeps them private, so
		/// only ToString shows them.
		/// </summary>
		private readonly bool mEnableSavedGames;
		private readonly MatchDelegate mMatchDelegate;
		private readonly string[] mScopes;

		private PlayGamesClientConfiguration(Builder builder)
		{
			mEnableSavedGames = builder.mEnableSavedGames;
			mMatchDelegate = builder.mMatchDelegate;
			mScopes = builder.mScopes.ToArray();
		}

		public override string ToString()
		{
			return string.Format("SavedGames ({0}), MatchDelegate ({1}), Scopes ({2})", mEnableSavedGames, mMatchDelegate != null, string.Join(", ", mScopes));
		}

		public class Builder
		{
			internal bool mEnableSavedGames;
			internal MatchDelegate mMatchDelegate;
			internal readonly List<string> mScopes = new List<string>();

			public Builder EnableSavedGames()
			{
				mEnableSavedGames = true;
				return this;
			}

			/// <summary>The delegate that gets the turn-based matches the player accepts.</summary>
			public Builder WithMatchDelegate(MatchDelegate matchDelegate)
			{
				mMatchDelegate = matchDelegate;
				return this;
			}

			public Builder AddOauthScope(string scope)
			{
				if (!mScopes.Contains(scope))
					mScopes.Add(scope);
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration(this);
			}
		}
	}
}
