/*
 * Scene asset that holds per-scene settings for spawning, rewards, portals and display, and
 * exposes many properties marked observable that combine those settings with the local player's
 * stored scene data. On Awake it gives its spawn manager, portal requirements and spawn data a
 * reference back to itself. Start loads the spawn data and every LateUpdate saves it. When the
 * scene loads it spawns pre-placed characters, monsters and other players, and as objects come and
 * go it tracks one access point and the player controllers present. Unlock, mastery and reward
 * checks run through CanTeleportTo, IsMastered and the Reward methods, which spend tickets or set
 * the rewarded flag only after items are granted.
 */
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using System;
using System.Collections.Generic;

namespace TORRILIO
{
	public class Scene : NorneFen.GDK.Scene
	{
		#region Public classes

		/// <summary>
		/// One drop entry that pairs a monster with an item it can drop. It is built from either a
		/// regular spawn entry or a timed spawn entry, and iItemDropInfo creates these.
		/// </summary>
		public class ItemDropInfo
		{
			public Item item;
			public Vector2 itemCount;
			public MonsterController monster;
			public float monsterSpawnTime;
			public float monsterSpawnRate;  // Pick 1 from all, 0 is invalid.
			public float itemDropRate;      // Random %, 0~1

			public ItemDropInfo(CharacterSpawnData charSpawn, ItemSpawnData itemSpawn)
			{
				item = itemSpawn.item as Item;
				itemCount = itemSpawn.itemCount;
				monster = (charSpawn.character as Character).monsterController;
				monsterSpawnRate = charSpawn.spawnRate;
				itemDropRate = itemSpawn.spawnRate;
			}

			/// <summary>
			/// Timed spawns have no pick rate of their own, so the rate is fixed at 1 and the
			/// repeat interval is kept as the spawn time. The other constructor leaves
			/// monsterSpawnTime at 0.
			/// </summary>
			public ItemDropInfo(TimedSpawnData timedSpawn, ItemSpawnData itemSpawn)
			{
				item = itemSpawn.item as Item;
				itemCount = itemSpawn.itemCount;
				monster = timedSpawn.spawnCharacter.monsterController;
				monsterSpawnRate = 1;
				monsterSpawnTime = timedSpawn.repeatSeconds;
				itemDropRate = itemSpawn.spawnRate;
			}
		}

		#endregion
		#region Fields

		/// <summary>
		/// Cache of the localized display name, cleared when the current language changes.
		/// </summary>
		private string mTemplateName;

		public ItemDrop monsterTicketDrop;
		public ItemDrop pkTicketDrop;
		public ItemDrop pkDrop;
		public ItemDrop masteredDrop;

		public float pkRatePerGoldUnit = 0.015f;
		public int pkRateGoldUnit = 200;

		public int rewardMonsterTickets = 5;
		public int rewardMonsterItemCount = 3;

		public int rewardPkTickets = 5;
		public int rewardPkItemCount = 3;
		
		public int rewardMastereItemCount = 1;

		public Currency downloadReward = new Currency();

		/// <summary>
		/// Base boss point cap, before maxBossPoint applies the local player's dungeon office
		/// reduction.
		/// </summary>
		[SerializeField]
		private int _maxBossPoint = 500;

		public SceneSpawnManager spawnManager;
		public SceneSpawnData spawnData = new SceneSpawnData();
		[DataObservable]
		public SceneOptions sceneOptions = new SceneOptions();

		public SOTeleporter teleporterToTown;
		public SOTeleportTarget defaultTeleportTarget;

		/// <summary>
		/// OnAddObject fills this with the first SceneAccessPoint added, and OnRemoveObject clears
		/// it when that object leaves.
		/// </summary>
		[NonSerialized]
		public SceneAccessPoint accessPoint;	// Setted automatically.

		[DataObservable]
		public Sprite spriteIcon;
		[DataObservable]
		public Sprite spriteBanner;
		[DataObservable]
		public Sprite spriteBackground;
		[DataObservable]
		public Sprite spriteTitle;

		[DataObservable]
		public SceneGroup sceneGroup;

		public bool alwaysAutoPlayable;
		public int difficultyLevel;
		public Scene nextDifficultScene;
		public Scene prevDifficultScene;
		public DungeonOfficeRequirements dungeonOfficeRequirements;

		public float rewardDrop_BossRate = 0.2f;
		[DataObservable]
		public PortalRequirements portalRequirements = new PortalRequirements();
		public List<PlayerController> playerControllers
		{
			get { return mPlayerControllers; }
		}

		/// <summary>
		/// Players currently in the scene, kept without duplicates by OnAddObject and
		/// OnRemoveObject.
		/// </summary>
		private List<PlayerController> mPlayerControllers = new List<PlayerController>();

		#endregion
		#region Properties

		public SceneRes sceneRes
		{
			get { return base.sceneRes as SceneRes; }
			set { base.sceneRes = value; }
		}

		/// <summary>
		/// Language-independent label made of the scene group's enum name, an underscore and the
		/// floor number.
		/// </summary>
		public string templateNameForLog
		{
			get { return sceneGroup.ToString() + "_" + floorNumber.ToString(); }
		}

		/// <summary>
		/// Language that the cached mTemplateName was built for; it stays Unknown until the name is
		/// first built.
		/// </summary>
		private SystemLanguage mLanguage = SystemLanguage.Unknown;

		/// <summary>
		/// Localized name, built lazily and rebuilt whenever the current language differs from
		/// mLanguage. Town scenes use only the group name. Other scenes append a space and the
		/// localized floor text when floorNumber is above 0, so floor 0 gives the group name alone.
		/// Without a LocalizationManager the base name is returned and nothing is cached. The
		/// setter writes only the base name and leaves the cache as it is.
		/// </summary>
		public override string templateName
		{
			get
			{
				if (!LocalizationManager.instance)
				{
					return base.templateName;
				}
	
				if (mLanguage != LocalizationManager.instance.currentLanguage)
				{
					mTemplateName = null;
				}

				if (string.IsNullOrEmpty(mTemplateName))
				{
					if (sceneOptions.isTown)
					{
						mTemplateName = LocalizationManager.instance.FormatLocalized("Scene/{0}", sceneGroup);
					}
					else
					{
						mTemplateName = string.Format("{0}{1}{2}"
							, LocalizationManager.instance.GetFormatted("Scene/{0}", sceneGroup)
							, (floorNumber > 0 ? " " : string.Empty), (floorNumber > 0 ?LocalizationManager.instance.GetFormatted("Scene/Floor/{0}", floorNumber) : string.Empty)
						);
					}
				}
		
				mLanguage = LocalizationManager.instance.currentLanguage; 
				return mTemplateName;
			}
			set
			{
				base.templateName = value;
			}
		}

		[DataObservable]
		public string sceneGroupName
		{
			get
			{ return LocalizationManager.instance.FormatLocalized("Scene/{0}", sceneGroup); }
		}

		[DataObservable]
		public string floorName
		{
			get { return LocalizationManager.instance.GetFormatted("Scene/Floor/{0}", floorNumber); }
		}

		/// <summary>
		/// Cap reduced by the local player's dungeon office upgrade for this scene. For example,
		/// 500 with a reduction of 0.25 gives RoundToInt(375) = 375, and a reduction of 0.2 gives
		/// 400. With no local character the raw cap is returned.
		/// </summary>
		public int maxBossPoint
		{
			get
			{
				if (!D.selfCharacter)
				{
					return _maxBossPoint;
				}

				float reduction = D.selfCharacter.dungeonOffice.GetUpgradeValue(templateId, DungeonOfficeFactor.BossPoint);
				return Mathf.RoundToInt(_maxBossPoint * (1f - reduction));
			}
		}

		/// <summary>
		/// Both gold rank flags are false during auto play or when there is no GoldRankManager.
		/// This one also needs the local character to be playing gold rank, while isGoldRankScene
		/// only checks that this scene is one of the manager's three scenes.
		/// </summary>
		[DataObservable]
		public bool isPlayingGoldRankScene
		{
			get
			{
				if (!GoldRankManager.instance || PortalRequirements.isAutoPlay)
				{
					return false;
				}
				if (!D.selfCharacter || !D.selfCharacter.isPlayingGoldRank)
				{
					return false;
				}
				return (GoldRankManager.instance.scene == this) || (GoldRankManager.instance.scene2 == this) || (GoldRankManager.instance.scene3 == this);
			}
		}

		[DataObservable]
		public bool isGoldRankScene
		{
			get
			{
				if (!GoldRankManager.instance || PortalRequirements.isAutoPlay)
				{
					return false;
				}
				return (GoldRankManager.instance.scene == this) || (GoldRankManager.instance.scene2 == this) || (GoldRankManager.instance.scene3 == this);
			}
		}

		[DataObservable]
		public int floorNumber = 1;

		/// <summary>
		/// A boss exists only when a boss prefab is set and the reduced cap is still positive, so a
		/// reduction of 1 or more removes the boss.
		/// </summary>
		[DataObservable]
		public bool hasSceneBoss
		{
			get
			{
				return spawnManager && spawnManager.sceneBossPrefab && maxBossPoint > 0;
			}
		}

		[DataObservable]
		public bool spawnedSceneBoss
		{
			get
			{ return hasSceneBoss && spawnManager.sceneBoss; }
		}

		/// <summary>
		/// Progress text for the previous difficulty. Once that scene has a full mark, the current
		/// value is shown as the max, e.g. 500/500; otherwise the stored points are shown, e.g.
		/// 120/500.
		/// </summary>
		[DataObservable]
		public string lockedBossPointDesc
		{
			get
			{
				if (!D.selfCharacter || !prevDifficultScene)
				{
					return string.Empty;
				}
				if (D.selfCharacter.sceneData.GetBossPointFull(prevDifficultScene) > 0)
				{
					return LocalizationManager.instance.Format("Dialog/SelectScene/Locked/Monster"
					, prevDifficultScene.floorNumber, prevDifficultScene.maxBossPoint, prevDifficultScene.maxBossPoint);
				}
				return LocalizationManager.instance.Format("Dialog/SelectScene/Locked/Monster"
					, prevDifficultScene.floorNumber, D.selfCharacter.sceneData.GetBossPoint(prevDifficultScene), prevDifficultScene.maxBossPoint);
			}
		}

		[DataObservable]
		public string lockedClearDesc
		{
			get
			{
				if (!D.selfCharacter || !prevDifficultScene)
				{
					return string.Empty;
				}
				return LocalizationManager.instance.Format("Dialog/SelectScene/Locked/Clear", prevDifficultScene.floorNumber);
			}
		}

		[DataObservable]
		public bool isDollTower
		{
			get
			{
				return (this.sceneGroup == SceneGroup.DollTower_SinkRuins || this.sceneGroup == SceneGroup.DollTower_DarkTemple || this.sceneGroup == SceneGroup.DollTower_KingsCastle);
			}
		}

		[DataObservable]
		public DungeonOffice.UpgradeData selfDungeonOfficeData
		{
			get
			{
				return D.selfCharacter ? D.selfCharacter.dungeonOffice.GetUpgradeData(templateId, false) : null;
			}
		}

		/// <summary>
		/// Matches by templateId rather than by instance, so any instance of the same template
		/// counts.
		/// </summary>
		[DataObservable]
		public bool isSelfScene
		{
			get
			{ return D.selfActor && D.selfActor.scene && (D.selfActor.scene.templateId == this.templateId); }
		}

		[DataObservable]
		public bool canTeleportTo
		{
			get
			{
				if (isSelfScene)
				{
					return false;
				}

				return CanTeleportTo(D.selfCharacter);
			}
		}

		/// <summary>
		/// In auto play only auto-playability matters. Otherwise the portal must be unlocked, the
		/// level requirement met and the previous scene's boss points full, and the player must not
		/// already be here.
		/// </summary>
		[DataObservable]
		public bool showTeleportButton
		{
			get
			{
				if (PortalRequirements.isAutoPlay)
				{
					return autoPlayable;
				}

				if(!portalRequirements.isUnlocked)
				{
					return false;
				}

				if(portalRequirements.isSatisfiedLevel == false || isPrevSceneBossPointFull == false) 
				{
					return false;
				}

				if(isSelfScene)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Also requires the mastered reward to have been claimed. IsMastered may record a
		/// boss-point-full mark as a side effect.
		/// </summary>
		[DataObservable]
		public bool isMastered
		{
			get
			{ return D.selfCharacter && IsMastered(D.selfCharacter, true); }
		}

		/// <summary>
		/// AddBossPoint is called with 0 points, so the stored points stay unchanged while its
		/// returned value is read.
		/// </summary>
		[DataObservable]
		public float bossRate
		{
			get
			{
				if (!D.selfCharacter)
				{
					return 0;
				}
				bool isMax;
				return D.selfCharacter.sceneData.AddBossPoint(this, 0, out isMax);
			}
		}

		[DataObservable]
		public string displayBossPoint
		{
			get { return bossPoint.ToString("N0") + "/" + maxBossPoint.ToString("N0"); }
		}

		[DataObservable]
		public int bossPoint
		{
			get { return (D.selfCharacter ? D.selfCharacter.sceneData.GetBossPoint(this) : 0); }
		}

		/// <summary>
		/// Reports 1 as soon as the full mark is set, without calling AddBossPoint.
		/// </summary>
		[DataObservable]
		public float bossFullRate
		{
			get
			{
				if (!D.selfCharacter)
				{
					return 0;
				}
				if (isBossPointFull)
				{
					return 1;
				}
				bool isMax;
				return D.selfCharacter.sceneData.AddBossPoint(this, 0, out isMax);
			}
		}

		[DataObservable]
		public bool isBossPointFull
		{
			get { return D.selfCharacter && IsBossPointFull(D.selfCharacter); }
		}

		[DataObservable]
		public int prevBossPoint
		{
			get { return prevDifficultScene ? prevDifficultScene.bossPoint : 0; }
		}

		[DataObservable]
		public int prevMaxBossPoint
		{
			get { return prevDifficultScene ? prevDifficultScene.maxBossPoint : 0; }
		}

		[DataObservable]
		public string prevSceneName
		{
			get
			{ return prevDifficultScene? prevDifficultScene.templateName : string.Empty; }
		}

		[DataObservable]
		public bool isPrevSceneBossPointFull
		{
			get
			{
				return D.selfCharacter && portalRequirements.IsSatisfiedPrevSceneBossPointFull(D.selfCharacter); 
			}
		}

		[DataObservable]
		public Character prevSceneBoss
		{
			get
			{ return prevDifficultScene && prevDifficultScene.spawnManager ? prevDifficultScene.spawnManager.sceneBossPrefab : null; }
		}

		[DataObservable]
		public bool isPrevSceneCleared
		{
			get
			{
				return D.selfCharacter && portalRequirements.IsSatisfiedPrevSceneClear(D.selfCharacter);
			}
		}

		[DataObservable]
		public bool isUnlocked
		{
			get
			{
				return (isPrevSceneBossPointFull && portalRequirements.isUnlocked);
			}
		}

		/// <summary>
		/// Doll tower scenes show their info even while locked.
		/// </summary>
		[DataObservable]
		public bool isUnlockedInfo
		{
			get
			{ return isUnlocked || isDollTower; }
		}

		[DataObservable]
		public bool autoPlayable
		{
			get
			{ return D.selfCharacter && SceneManager.instance && SceneManager.instance.IsAutoPlayable(this); }
		}

		/// <summary>
		/// True when mastery holds without requiring a claimed reward and the reward has not yet
		/// been claimed; RewardMastered uses the same mastery check.
		/// </summary>
		[DataObservable]
		public bool canReceiveReward
		{
			get
			{
				return IsMastered(D.selfCharacter, false) && !D.selfCharacter.sceneData.IsRewarded(this);
			}
		}

		#region monsters list

		/// <summary>
		/// Reused buffer for GetRandomMonster, cleared on every call.
		/// </summary>
		List<CharacterSpawnData> mSceneMonsters = new List<CharacterSpawnData>();

		#endregion

		#region kill count monsters list
		/// <summary>
		/// Static scratch set that GetMonsterKillCount uses to count each monster template once. It
		/// is shared by all scenes and cleared before and after each count.
		/// </summary>
		private static HashSet<Guid> mKillCountMonsters = new HashSet<Guid>();
		#endregion

		#endregion
		#region Monster status

		private List<ItemDropInfo> mItemDropInfo;

		/// <summary>
		/// Lazily built list of possible item drops from regular and timed spawns. It is built once
		/// and cached, and it stays cached even when empty because there is no spawn manager.
		/// Monsters without a drop spawner are skipped, and only valid items marked for drop use
		/// are listed.
		/// </summary>
		public List<ItemDropInfo> iItemDropInfo
		{
			get
			{
				if (mItemDropInfo == null)
				{
					mItemDropInfo = new List<ItemDropInfo>();

					if (!spawnManager)
						return mItemDropInfo;

					foreach (var charSpawn in spawnManager.spawnDataList)
					{
						Character c = charSpawn.character as Character;
						MonsterController monster = c ? c.monsterController : null;
						if (!monster || !monster.dropItemSpawner)
							continue;

						foreach (var itemSpawn in monster.dropItemSpawner.spawnDataList)
						{
							if (itemSpawn.isValid && itemSpawn.item.itemUse.inDrop)
								mItemDropInfo.Add(new ItemDropInfo(charSpawn, itemSpawn));
						}
					}

					foreach (var timedSpawn in spawnManager.timedSpawnList)
					{
						var c = timedSpawn.spawnCharacter;
						MonsterController monster = c ? c.monsterController: null;
						if (monster == false || monster.dropItemSpawner == false)
							continue;

						foreach (var itemSpawn in monster.dropItemSpawner.spawnDataList)
						{
							if (itemSpawn.isValid && itemSpawn.item.itemUse.inDrop)
								mItemDropInfo.Add(new ItemDropInfo(timedSpawn, itemSpawn));
						}
					}
				}

				return mItemDropInfo;
			}
		}

		[EditorButton("TestRewardMonsterTicket")]
		public bool testRewardMonsterTicket;

		public void TestRewardMonsterTicket()
		{
			RewardRandomItems(monsterTicketDrop, rewardMonsterItemCount, "MonsterTicket.Test");
		}

		[EditorButton("ToggleKillBoss")]
		public bool toggleKillBoss;

		public void ToggleKillBoss()
		{
			if (!spawnManager || !spawnManager.sceneBossPrefab)
				return;

			if (D.selfCharacter)
			{
				_ToggleKillBoss(D.selfCharacter);
			}
		}
		/// <summary>
		/// Flips the boss kill state. A recorded kill is reset and the mastered reward flag is
		/// cleared; otherwise one kill is added. SceneManager then refreshes its auto-playable
		/// scenes.
		/// </summary>
		public void _ToggleKillBoss(Character character)
		{
			if (character.huntingStats.GetKillCount(spawnManager.sceneBossPrefab.templateId) > 0)
			{
				character.huntingStats.ResetKillCount(spawnManager.sceneBossPrefab.templateId);
				character.sceneData.SetRewarded(this, false);
			}
			else
			{
				character.huntingStats.AddKillCount(spawnManager.sceneBossPrefab.templateId, 1, true);
			}

			SceneManager.instance.RefreshAutoPlayableScenes();
		}

		[EditorButton("ToggleBossPointFull")]
		public bool toggleBossPointFull;

		/// <summary>
		/// Flips the full mark. When the mark is set, the stored count is subtracted to bring it to
		/// 0 and maxBossPoint points are removed. Otherwise the count becomes 1 and maxBossPoint
		/// points are added.
		/// </summary>
		public void ToggleBossPointFull()
		{
			if (!spawnManager || !spawnManager.sceneBossPrefab)
				return;

			int bossPoint = D.selfCharacter.sceneData.GetBossPointFull(this);
			if (bossPoint > 0)
			{
				D.selfCharacter.sceneData.AddBossPointFull(this, -bossPoint);

				bool isMax;
				D.selfCharacter.sceneData.AddBossPoint(this, -maxBossPoint, out isMax);
			}
			else
			{
				D.selfCharacter.sceneData.AddBossPointFull(this, 1);

				bool isMax;
				D.selfCharacter.sceneData.AddBossPoint(this, maxBossPoint, out isMax);
			}

			SceneManager.instance.RefreshAutoPlayableScenes();
		}

		[EditorButton("ToggleDownloaded")]
		public bool toggleDownloaded;

		/// <summary>
		/// Flips the local player's downloaded flag for this scene.
		/// </summary>
		public void ToggleDownloaded()
		{
			if(D.selfCharacter.sceneData.IsDownloaded(this))
			{
				D.selfCharacter.sceneData.SetDownloaded(this, false);
			}
			else
			{
				D.selfCharacter.sceneData.SetDownloaded(this, true);
			}
		}

		#endregion

		public AutoSettings autoSettings = new AutoSettings();

		[EditorButton("TestRewardPkTicket")]
		public bool testRewardPkTicket;

		public void TestRewardPkTicket()
		{
			RewardRandomItems(pkTicketDrop, rewardPkItemCount, "PkTicket.Test");
		}

		#region MonoBehaviour
		[EditorButton("EditorSetupScene")]
		public bool editorSetupScene;

		/// <summary>
		/// Editor helper that points the portal requirements and every timed spawn back at this
		/// scene. It also turns any timed spawn that is neither mimic nor boss into a mimic and
		/// logs that change.
		/// </summary>
		public void EditorSetupScene()
		{
			bool dirty = false;

			if (portalRequirements.scene != this)
			{
				portalRequirements.scene = this;
				dirty = true;
			}

			if (spawnManager)
			{
				for (int i = 0; i < spawnManager.timedSpawnList.Count; i++)
				{
					if (spawnManager.timedSpawnList[i].scene != this)
					{
						spawnManager.timedSpawnList[i].scene = this;
						dirty = true;
					}

					if (spawnManager.timedSpawnList[i].isMimic == false && spawnManager.timedSpawnList[i].isBoss == false)
					{
						LogMon.Log("<b>Scene.EditorSetupScene() : Setup Mimic, Scene (" + this.templateName + ")");
						spawnManager.timedSpawnList[i].isMimic = true;
						dirty = true;
					}
				}
			}
		}

		/// <summary>
		/// Back-references are set here, before Start, so spawnData already has its scene when
		/// LoadData runs.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			if (spawnManager)
				spawnManager.scene = this;
			portalRequirements.scene = this;
			spawnData.scene = this;
		}

		protected override void Start()
		{
			base.Start();
			spawnData.LoadData();
		}

		/// <summary>
		/// Saves spawn data after each frame's updates.
		/// </summary>
		protected override void LateUpdate()
		{
			base.LateUpdate();
			spawnData.SaveData();
		}

		#endregion
		#region Scene

		/// <summary>
		/// accessPoint takes the first SceneAccessPoint added; while it is null, adding any other
		/// object assigns null and leaves it empty. Only character actors whose character has a
		/// PlayerController are tracked, and each only once.
		/// </summary>
		protected override void OnAddObject(ISceneObject sceneObject)
		{
			base.OnAddObject(sceneObject);

			if(!this.accessPoint)
			{
				accessPoint = sceneObject as SceneAccessPoint;
			}

			if(!(sceneObject is CharacterActor))
				return;

			PlayerController playerController = (sceneObject as CharacterActor).character ? (sceneObject as CharacterActor).character.controller as PlayerController : null;
			if(!playerController)
				return;

			if(mPlayerControllers.Contains(playerController))
				return;

			mPlayerControllers.Add(playerController);
		}

		/// <summary>
		/// The access point is cleared only when the removed object is the current one.
		/// </summary>
		protected override void OnRemoveObject(ISceneObject sceneObject)
		{
			base.OnRemoveObject(sceneObject);

			if(this.accessPoint && this.accessPoint == (sceneObject as SceneAccessPoint))
			{
				this.accessPoint = null;
			}

			if(!(sceneObject is CharacterActor))
				return;

			PlayerController playerController = (sceneObject as CharacterActor).character ? (sceneObject as CharacterActor).character.controller as PlayerController : null;
			if(!playerController)
				return;

			mPlayerControllers.Remove(playerController);
		}

		/// <summary>
		/// Spawns pre-placed characters, monsters and other players as soon as the scene loads,
		/// then applies or rolls back sleep according to sceneOptions.rollbackSleep.
		/// </summary>
		protected override void OnLoaded()
		{
			base.OnLoaded();

			if (spawnManager)
			{
				spawnManager.LoadPreSpawnedCharacter();
				spawnManager.SpawnMonsters(0);
				spawnManager.SpawnOtherPlayers(0);
			}

			if(sceneOptions.rollbackSleep)
			{
				AppManager.instance.RollbackSleep();
			}
			else
			{
				AppManager.instance.ApplySleep();
			}
		}

		protected override void OnUnloaded()
		{
			base.OnUnloaded();

			if (spawnManager)
			{
				spawnManager.ClearOtherPlayers();
			}
		}

		#endregion
		#region Utility

		/// <summary>
		/// Scene group entries are never teleport targets, and a null character passes. checkTicket
		/// chooses between the full portal check and the level check alone. In both cases, when the
		/// portal requires it, the previous difficulty's boss points must be full for this
		/// character.
		/// </summary>
		public bool CanTeleportTo(Character character, bool checkTicket = true)
		{
			if (sceneOptions.isSceneGroup)
			{
				return false;
			}

			if (!character)
			{
				return true;
			}

			if (checkTicket)
			{
				if(!portalRequirements.IsSatisfied(character))
				{
					return false;
				}
			}
			else
			{
				if(!portalRequirements.IsSatisfiedLevel(character))
				{
					return false;
				}
			}

			if(portalRequirements.needPrevSceneBossPointFull && this.prevDifficultScene && !prevDifficultScene.IsBossPointFull(character))
			{
				return false;
			}
			

			return true;
		}

		/// <summary>
		/// Needs a boss, as decided by hasSceneBoss, and at least one recorded kill of the boss
		/// prefab's template.
		/// </summary>
		public bool KilledSceneBoss(Character character)
		{
			if (sceneOptions.isSceneGroup)
			{
				return false;
			}

			return hasSceneBoss && character.huntingStats.GetKillCount(spawnManager.sceneBossPrefab.templateId) > 0;
		}

		/// <summary>
		/// Checks run in order: the scene is not a scene group or town, the character is a player
		/// with hunting stats, and the scene is reachable by level. If no full mark exists yet, a
		/// boss kill or a claimed reward writes one, which changes IsBossPointFull for this
		/// character; without either, a scene with a boss fails. Scenes without a boss count as
		/// mastered once the level holds. With a boss, a kill is needed, plus a claimed reward when
		/// checkRewarded is true.
		/// </summary>
		public bool IsMastered(Character character, bool checkRewarded = false)
		{
			if (sceneOptions.isSceneGroup)
			{
				return false;
			}

			if (!character)
			{
				return false;
			}

			if (!character.isPlayer || character.huntingStats == null)
			{
				return false;
			}

			if (sceneOptions.isTown)
			{
				return false;
			}

			if (!CanTeleportTo(character, false))
			{
				return false;
			}

			bool killed = KilledSceneBoss(character);
			if(character.sceneData.GetBossPointFull(this) == 0)
			{
				if(killed || character.sceneData.IsRewarded(this))
				{
					character.sceneData.AddBossPointFull(this, 1);
				}
				else if(hasSceneBoss)
				{
					return false;
				}
			}

			if(!portalRequirements.IsSatisfiedLevel(character))
			{
				return false;
			}

			if (!hasSceneBoss)
			{
				return true;
			}

			if(checkRewarded && !character.sceneData.IsRewarded(this))
			{
				return false;
			}

			return killed;
		}

		/// <summary>
		/// Fills the reused buffer through ObjectSpawnerHelper.DiceCount and returns the first
		/// entry's controller. It returns null when nothing was added or there is no spawn manager.
		/// </summary>
		public MonsterController GetRandomMonster()
		{
			if (!spawnManager)
				return null;

			mSceneMonsters.Clear();
			ObjectSpawnerHelper.DiceCount(spawnManager, mSceneMonsters);

			return mSceneMonsters.Count == 0 ? null : (mSceneMonsters[0].character.controller as MonsterController);
		}

		public bool IsBossPointFull(Character character)
		{
			return character.sceneData.GetBossPointFull(this) > 0;
		}

		/// <summary>
		/// Tickets are spent only after the items are granted, so a failed grant keeps them. With 7
		/// tickets and rewardMonsterTickets at 5, one reward leaves 2, while 4 tickets returns
		/// false.
		/// </summary>
		public bool RewardMonsterTicket()
		{
			if (!monsterTicketDrop)
			{
				LogMon.LogError("Scene.RewardMonsterTicket() error : monsterTicketDrop is not set in scene (" + templateName + ") !!!", this);
				return false;
			}

			var sceneData = D.selfCharacter ? D.selfCharacter.sceneData : null;
			if (sceneData == null)
				return false;

			if (sceneData.GetMonsterTicket(this) < rewardMonsterTickets)
				return false;

			if (!RewardRandomItems(monsterTicketDrop, rewardMonsterItemCount, "MonsterTicket.Reward"))
				return false;

			sceneData.AddMonsterTicket(this, -rewardMonsterTickets);

			return true;
		}

		/// <summary>
		/// Same flow as RewardMonsterTicket, using PK tickets and pkTicketDrop.
		/// </summary>
		public bool RewardPkTicket()
		{
			if (!pkTicketDrop)
			{
				LogMon.LogError("Scene.RewardMonsterTicket() error : pkTicketDrop is not set in scene (" + templateName + ") !!!", this);
				return false;
			}

			var sceneData = D.selfCharacter ? D.selfCharacter.sceneData : null;
			if (sceneData == null)
				return false;

			if (sceneData.GetPkTicket(this) < rewardPkTickets)
				return false;

			if (!RewardRandomItems(pkTicketDrop, rewardPkItemCount, "PKTicket.Reward"))
				return false;

			sceneData.AddPkTicket(this, -rewardPkTickets);

			return true;
		}

		/// <summary>
		/// Grants the mastered drop when mastery holds without a claimed reward, then marks the
		/// reward as claimed so IsMastered with checkRewarded true can pass.
		/// </summary>
		public bool RewardMastered()
		{
			if (!masteredDrop)
			{
				LogMon.LogError("Scene.RewardMastered() error : masteredDrop is not set in scene (" + templateName + ") !!!", this);
				return false;
			}

			var sceneData = D.selfCharacter ? D.selfCharacter.sceneData : null;
			if (sceneData == null)
				return false;

			if (!IsMastered(D.selfCharacter, false))
				return false;

			if (!RewardRandomItems(masteredDrop, rewardMastereItemCount, "Mastered.Reward"))
				return false;

			sceneData.SetRewarded (this, true);
			
			return true;
		}

		/// <summary>
		/// Grants itemCount items from the drop to the local character, tagged with the scene's
		/// display name.
		/// </summary>
		private bool RewardRandomItems(ItemDrop rewardDrop, int itemCount, string shortMessage)
		{
			if (!rewardDrop.RewardItems(D.selfCharacter, itemCount, shortMessage, string.Empty, "Scene", templateName))
				return false;

			return true;
		}

		/// <summary>
		/// Returns 0 for a template already counted in this pass, so a template listed in several
		/// spawn lists adds its kills only once.
		/// </summary>
		private int GetMonsterKillCount(Character character, Guid templateId)
		{
			if (mKillCountMonsters.Contains(templateId))
				return 0;

			mKillCountMonsters.Add(templateId);
			return character.huntingStats.GetKillCount(templateId);
		}

		/// <summary>
		/// Sums kills over regular spawns and, when asked, over mimic and boss timed spawns and the
		/// scene boss. Duplicates count once: a monster in both a regular and a mimic spawn with 10
		/// kills adds 10, not 20.
		/// </summary>
		public int GetMonsterKillCount(Character character, bool includeBoss, bool includeMimic)
		{
			if (!spawnManager || !character) return 0;

			mKillCountMonsters.Clear();
			int ret = 0;

			foreach (var spawnMon in spawnManager.spawnDataList)
			{
				Character monster = spawnMon.character as Character;
				if (!monster) continue;

				ret += GetMonsterKillCount(character, monster.templateId);
			}

			foreach (var spawnData in spawnManager.timedSpawnList)
			{
				if (includeMimic && spawnData.isMimic)
					foreach (var spawnMon in spawnData.monsters)
					{
						if (spawnMon)
							ret += GetMonsterKillCount(character, spawnMon.character.templateId);
					}

				if (includeBoss && spawnData.isBoss)
					foreach (var spawnMon in spawnData.monsters)
					{
						if (spawnMon)
							ret += GetMonsterKillCount(character, spawnMon.character.templateId);
					}
			}

			if (includeBoss && spawnManager.sceneBossPrefab)
				ret += GetMonsterKillCount(character, spawnManager.sceneBossPrefab.templateId);

			mKillCountMonsters.Clear();
			return ret;
		}

		#endregion

		/// <summary>
		/// Admin debug view that lists spawned other players, the count still spawning, and the
		/// seconds left until each pending respawn.
		/// </summary>
		public void DrawAdmin()
		{
			if (!spawnManager)
				return;

			UnityGUI.Label(this.templateName, "");
			UnityGUI.Label("-----------------------", "");

			UnityGUI.Label("--- OtherPlayers ---", "");
			for (int i = 0; i < spawnManager.otherPlayers.Count; i++)
			{
				UnityGUI.Label("Spawned : ", spawnManager.otherPlayers[i].character.debugInfo);
			}
			UnityGUI.Label("Spawning : ", spawnManager.spawningOtherPlayerCount.ToString());
			for (int i = 0; i < spawnManager.playerRespawnInfo.Count; i++)
			{
				UnityGUI.Label("Respawn Left : ", (spawnManager.playerRespawnInfo[i].respawnTime - Time.time).ToString());
			}
		}
	}
}
