namespace TORRILIO
{
	using UnityEngine;
	using NorneFen;

	/// <summary>
	/// The class SceneOptions indicates how scene behave.
	/// For example Arena, Town, normal dungeon, ...,  including Respawn or not. 
	/// </summary>
	[System.Serializable]
	public class SceneOptions : IDataContainer 
	{
		#region Public Memeber
		[DataObservable] public bool isTown = false;
		[DataObservable] public bool isSceneGroup = false;
		[DataObservable] public bool isArena = false;
		[DataObservable] public bool isNormalDungeon = false;
		[DataObservable] public bool isVolatile = false;
		// Respawn or dispear when user select "return" sequence. 
		public bool respawnScene = false;
		[DataObservable] public bool itemTransferable = false;
		[DataObservable] public bool itemIdentifiable = false;

		// Mana/Hp/Dp would be full point when user to enter scene.
		// It's used for PK scene. 
		[DataObservable] public bool setFullPoints = false;
		[DataObservable] public bool isPKScene = false;

		/// <summary>
		/// Scene specific option
		/// </summary>
		public bool openDollTowerOnKillBoss = false;
		public bool autoTeleportOnClear = false;
		public bool rollbackSleep = false;
		public bool exceedBossPoint = false;

		/// <summary>
		/// Drop items on scene
		/// </summary>
		[DataObservable] public bool dropItems = true;

		/// <summary>
		/// Drop currency
		/// </summary>
		[DataObservable] public bool dropCurrency = true;
		public bool showInMonsterInfo = true;
		public bool visibleInMonsterInfo = true;
		#endregion

		#region Propeties
	 
		/// <summary>
		/// Gold rank needs a normal dungeon that also drops currency.
		/// </summary>
		public bool canStartGoldRank{ get{ return isNormalDungeon && dropCurrency; } }

		[DataObservable]
		public bool fullAgro
		{
			get
			{	
				// Arenas are always fully aggressive. Elsewhere it depends on the global scene
				// mode, so the value can change while the options stay the same.
				if( isArena == true)
					return true;

				// PK Test mode
				if( SceneManager.instance && SceneManager.instance.sceneMode == SceneMode.PKTest)
					return true;

				return false;
			}
		}
		/// <summary>
		/// Only towns and arenas are excluded from auto return.
		/// </summary>
		public bool autoReturn { get{ return isTown == false && isArena == false ; } }
		/// <summary>
		/// PK kills in arenas are never recorded, even when isPKScene is set.
		/// </summary>
		public bool recordPKHistory { get{ return isPKScene == true && isArena == false; } }
		/// <summary>
		/// Requires both an arena and respawnScene. Either one alone spawns no local users.
		/// </summary>
		public bool spawnLocalUsers { get{ return isArena == true && respawnScene; } }
		/// <summary>
		/// User dropped money & exp were lost when he die on normal dungeon.
		/// </summary>
		/// <value><c>true</c> if allow drop rate penalty; otherwise, <c>false</c>.</value>
		public bool allowDropRatePenalty{ get{ return isNormalDungeon; } }

		#endregion
	}
}
