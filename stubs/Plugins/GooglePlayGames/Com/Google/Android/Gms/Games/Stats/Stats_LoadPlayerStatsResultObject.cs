// Stand-in for the Play Games plugin's Com.Google.Android.Gms.Games.Stats.Stats_LoadPlayerStatsResultObject:
// the wrapped Java object that answers Stats.loadPlayerStats, with the call's status and the
// statistics it read.
using Com.Google.Android.Gms.Common.Api;

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
	{
		private readonly Status mStatus;
		private readonly PlayerStats mPlayerStats;

		public Stats_LoadPlayerStatsResultObject(Status status, PlayerStats playerStats)
		{
			mStatus = status;
			mPlayerStats = playerStats;
		}

		public Status getStatus()
		{
			return mStatus;
		}

		public PlayerStats getPlayerStats()
		{
			return mPlayerStats;
		}
	}
}
