/*
 * String constants naming achievements and leaderboards for three dungeons by floor: kingscastle
 * floors 1 to 7, darktemple 1 to 6 and sinkruins 1 to 5. Each floor has one achievement and one
 * leaderboard, giving 18 of each and 36 in all. Every value is its field name with GPG_ID_ in
 * front.
 */
namespace TORRILIO
{
	/// <summary>
	/// Holds only const fields, so it has no instances or state; const strings are compiled into
	/// each caller, so a changed value takes effect only after callers are rebuilt.
	/// </summary>
	public static class GPGService
	{
		/// <summary>
		/// Achievement names end in _floor_clear and leaderboard names end in _floor, so a floor's
		/// pair differs only by prefix and that suffix.
		/// </summary>
		public const string achievement_kingscastle_1st_floor_clear="GPG_ID_achievement_kingscastle_1st_floor_clear";
		public const string achievement_kingscastle_4th_floor_clear="GPG_ID_achievement_kingscastle_4th_floor_clear";
		public const string achievement_kingscastle_2nd_floor_clear="GPG_ID_achievement_kingscastle_2nd_floor_clear";
		/// <summary>
		/// Fields are not grouped by kind, dungeon or floor; achievements and leaderboards are
		/// interleaved, so look a constant up by name.
		/// </summary>
		public const string leaderboard_kingscastle_3rd_floor="GPG_ID_leaderboard_kingscastle_3rd_floor";
		public const string achievement_kingscastle_7th_floor_clear="GPG_ID_achievement_kingscastle_7th_floor_clear";
		/// <summary>
		/// The dungeon parts of the names match SceneGroup members DarkTemple, KingsCastle and
		/// SinkRuins in lowercase.
		/// </summary>
		public const string leaderboard_darktemple_5th_floor="GPG_ID_leaderboard_darktemple_5th_floor";
		public const string leaderboard_darktemple_1st_floor="GPG_ID_leaderboard_darktemple_1st_floor";
		public const string leaderboard_kingscastle_7th_floor="GPG_ID_leaderboard_kingscastle_7th_floor";
		public const string achievement_sinkruins_3rd_floor_clear="GPG_ID_achievement_sinkruins_3rd_floor_clear";
		public const string achievement_darktemple_1st_floor_clear="GPG_ID_achievement_darktemple_1st_floor_clear";
		public const string achievement_sinkruins_2nd_floor_clear="GPG_ID_achievement_sinkruins_2nd_floor_clear";
		public const string achievement_darktemple_4th_floor_clear="GPG_ID_achievement_darktemple_4th_floor_clear";
		public const string achievement_darktemple_2nd_floor_clear="GPG_ID_achievement_darktemple_2nd_floor_clear";
		public const string leaderboard_darktemple_4th_floor="GPG_ID_leaderboard_darktemple_4th_floor";
		public const string leaderboard_darktemple_2nd_floor="GPG_ID_leaderboard_darktemple_2nd_floor";
		public const string leaderboard_kingscastle_6th_floor="GPG_ID_leaderboard_kingscastle_6th_floor";
		public const string achievement_sinkruins_5th_floor_clear="GPG_ID_achievement_sinkruins_5th_floor_clear";
		public const string leaderboard_darktemple_3rd_floor="GPG_ID_leaderboard_darktemple_3rd_floor";
		public const string achievement_kingscastle_6th_floor_clear="GPG_ID_achievement_kingscastle_6th_floor_clear";
		public const string leaderboard_sinkruins_1st_floor="GPG_ID_leaderboard_sinkruins_1st_floor";
		public const string achievement_kingscastle_3rd_floor_clear="GPG_ID_achievement_kingscastle_3rd_floor_clear";
		public const string leaderboard_kingscastle_5th_floor="GPG_ID_leaderboard_kingscastle_5th_floor";
		public const string leaderboard_kingscastle_1st_floor="GPG_ID_leaderboard_kingscastle_1st_floor";
		public const string leaderboard_sinkruins_5th_floor="GPG_ID_leaderboard_sinkruins_5th_floor";
		public const string achievement_darktemple_6th_floor_clear="GPG_ID_achievement_darktemple_6th_floor_clear";
		public const string achievement_sinkruins_1st_floor_clear="GPG_ID_achievement_sinkruins_1st_floor_clear";
		public const string leaderboard_sinkruins_3rd_floor="GPG_ID_leaderboard_sinkruins_3rd_floor";
		public const string achievement_darktemple_3rd_floor_clear="GPG_ID_achievement_darktemple_3rd_floor_clear";
		public const string achievement_kingscastle_5th_floor_clear="GPG_ID_achievement_kingscastle_5th_floor_clear";
		public const string leaderboard_kingscastle_4th_floor="GPG_ID_leaderboard_kingscastle_4th_floor";
		public const string leaderboard_kingscastle_2nd_floor="GPG_ID_leaderboard_kingscastle_2nd_floor";
		public const string leaderboard_sinkruins_4th_floor="GPG_ID_leaderboard_sinkruins_4th_floor";
		public const string leaderboard_sinkruins_2nd_floor="GPG_ID_leaderboard_sinkruins_2nd_floor";
		public const string achievement_sinkruins_4th_floor_clear="GPG_ID_achievement_sinkruins_4th_floor_clear";
		public const string achievement_darktemple_5th_floor_clear="GPG_ID_achievement_darktemple_5th_floor_clear";
		/// <summary>
		/// Every listed floor has both an achievement and a leaderboard constant; a new floor keeps
		/// that pairing by adding both.
		/// </summary>
		public const string leaderboard_darktemple_6th_floor="GPG_ID_leaderboard_darktemple_6th_floor";
	}
}
