using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.IAP;
using NorneFen.Network;
using NorneFen.UI;

namespace TORRILIO
{
	/// <summary>
	/// The game's character: players, monsters, pets and NPCs. On top of the engine character it
	/// holds the stats (base, level, buff and live factors, points), the bags, the currencies, the
	/// combat state (status, aggro, attack ranges), the timed effects (PK protection, hot time,
	/// oracle eye, doll tower, free entrance, entrance tickets), the gold rank state and the
	/// sub-data saved with it (scene data, dungeon office, hunting stats).
	/// </summary>
	public class Character : CharacterEnum<ActionType>
	{
		#region Constants

		/// <summary>
		/// Ids 21 to 25 belong to NorneFen.GDK.Character, 121 and up to NPC, 131 and up to Pet, so
		/// the ids added here stay between 101 and 120.
		/// </summary>
		public new enum NetworkData
		{
			Gold = 101,
			Points = 102,
			Level = 103,
			EXP = 104,
			HuntingSceneId = 105,
			HotTimeCount = 106,
			HotTimeStartTime = 107,
			MaxIncubatorSlots = 108,
			PetFoodId = 109,
			IsValidName = 110,
			DollPoint = 111,
		}

		/// <summary>
		/// Why the character last went back to town on its own.
		/// </summary>
		public enum ReturnReason
		{
			None,
			HuntingBagFull,
		}

		/// <summary>
		/// A target standing closer than this share of the two radii is pushed back out to them
		/// when hit.
		/// </summary>
		public const float PUSH_DISTANCE_SCALE = 0.9f;

		/// <summary>
		/// Share of the attack distance a character walks up to, so that it ends inside its range.
		/// </summary>
		public const float APPROACH_DISTANCE_SCALE = 0.9f;

		public const string TIMER_PK = "PK";
		public const string TIMER_HOT_TIME = "HotTime";
		public const string TIMER_ORACLE_EYE = "OracleEye";
		public const string TIMER_DOLL_TOWER = "DollTower";
		public const string TIMER_FREE_ENTRANCE = "FreeEntrance";
		public const string TIMER_ENTRANCE_TICKET = "EntranceTicket";

		#endregion

		#region Static

		/// <summary>
		/// Admin toggles for the debug line above the characters: the self player's only, or
		/// everyone's.
		/// </summary>
		public static bool showSelfDebugString;
		public static bool showAllDebugString;

		/// <summary>
		/// Raised when a character's oracle eye time changes.
		/// </summary>
		public static EventDelegates1<Character> onChangeOracleEye = new EventDelegates1<Character>();

		#endregion

		#region Events

		public EventDelegates2<Character, CharacterStatus> onChangeStatus = new EventDelegates2<Character, CharacterStatus>();

		/// <summary>
		/// Raised on the damaged character with itself and the damage.
		/// </summary>
		public EventDelegates2<Character, Damage> onDamaged = new EventDelegates2<Character, Damage>();

		/// <summary>
		/// Raised after an item was picked up, with the item, the item it was split from and the
		/// picked up count.
		/// </summary>
		public EventDelegates3<Item, Guid, int> onPickupItem = new EventDelegates3<Item, Guid, int>();

		public EventDelegates1<Character> onChangeIncubatorSlots = new EventDelegates1<Character>();

		#endregion

		#region Inspector

		[Preview]
		public Sprite sprite;
		[Preview]
		public Sprite smallIcon;
		[Preview]
		public Sprite timeMonsterBGSprite;

		/// <summary>
		/// Town the character comes back to after death, and where a new character starts.
		/// </summary>
		[Template(typeof(Scene))]
		public string respawnScene = string.Empty;

		/// <summary>
		/// Level table: entry 0 is level 1. MaxEXP is cumulative.
		/// </summary>
		[AdvancedList]
		public List<LevelFactor> levelFactors = new List<LevelFactor>();

		/// <summary>
		/// How far beyond the two radii an item can be picked up.
		/// </summary>
		public float pickupRange = 1f;

		/// <summary>
		/// Attack distance scale for the hits after the first swing, so a target that steps back a
		/// little during the swing is still hit.
		/// </summary>
		public float hitRangeScale = 1.2f;

		public bool showHotTime = true;

		[SerializeField]
		private int _maxIncubatorSlots = 1;

		#endregion

		#region Components

		public ItemBag huntingBag;
		public ItemBag itemStorage;
		public ItemBag trashBag;
		public SkillEquipments skillEquipments;
		public ShortcutSlots shortcutSlotsHP;
		public ShortcutSlots shortcutSlotsMP;
		public ItemExchangeSlots craftItemSlots;
		public ItemExchangeSlots enchantScrollSlots;
		public FactorContainer baseFactorContainer;
		public PointContainer basePointContainer;
		public LevelContainer levelContainer;
		public CombatHistory combatHistory;

		#endregion

		#region Containers

		/// <summary>
		/// Live stats: the base stats, the level, the equipment and the buffs added up.
		/// </summary>
		[NonSerialized]
		public FactorContainer2 factorContainer = new FactorContainer2();

		/// <summary>
		/// Skill and buff effects that add to the stats, and those that scale them.
		/// </summary>
		[NonSerialized]
		public FactorContainerAll buffSkillContainer_Add = new FactorContainerAll();
		[NonSerialized]
		public FactorContainerAll buffSkillContainer_AddMul = new FactorContainerAll();

		private PointContainer2 mPointContainer = new PointContainer2();

		public AggroList aggroList = new AggroList();

		public AutoItemSlot autoItemSlot1 = new AutoItemSlot();
		public AutoItemSlot autoItemSlot2 = new AutoItemSlot();
		public AutoItemSlot autoItemSlot3 = new AutoItemSlot();

		[NonSerialized]
		public CharacterSceneData sceneData = new CharacterSceneData();
		[NonSerialized]
		public DungeonOffice dungeonOffice = new DungeonOffice();
		[NonSerialized]
		public HuntingStats huntingStats = new HuntingStats();

		[NonSerialized]
		public List<SkillOnDamage> damageSkills = new List<SkillOnDamage>();

		#endregion

		#region Timers

		public ChargeTimer entranceTicketTimer = new ChargeTimer { timerGroup = TIMER_ENTRANCE_TICKET };

		public TimerSignal pkTimerSignal = new TimerSignal(TIMER_PK);
		public TimerSignal hotTimerSignal = new TimerSignal(TIMER_HOT_TIME);
		public TimerSignal oracleEyeTimerSignal = new TimerSignal(TIMER_ORACLE_EYE);
		public TimerSignal dollTowerTimerSignal = new TimerSignal(TIMER_DOLL_TOWER);
		public TimerSignal freeEntranceTicketTimerSignal = new TimerSignal(TIMER_FREE_ENTRANCE);

		/// <summary>
		/// The running timers of the signals; null until the signals are set up.
		/// </summary>
		public Timer pkTimer { get { return pkTimerSignal.signalTimer; } }
		public Timer hotTimer { get { return hotTimerSignal.signalTimer; } }
		public Timer oracleEyeTimer { get { return oracleEyeTimerSignal.signalTimer; } }

		#endregion

		#region Fields

		private CharacterStatus mStatus = CharacterStatus.Normal;
		private ulong mGold;
		private string mDebugString = string.Empty;
		private int mDungeonLevel;
		private int mDungeonMasterLevel;
		private int mIncubatorSlots;
		private int mHotTimeCount;
		private DateTime mHotTimeStartTime = DateTime.MinValue;
		private Guid mHuntingSceneId = Guid.Empty;
		private Guid mPetFoodId = Guid.Empty;
		private bool mIsValidName;
		private int mDollPoint;

		[NonSerialized]
		public bool unbeatable;
		[NonSerialized]
		public int killedMonsterCount;
		[NonSerialized]
		public float lastAttackTime;
		[NonSerialized]
		public ReturnReason returnReason = ReturnReason.None;

		#endregion

		#region Gold rank

		/// <summary>
		/// The running gold rank; set from the gold rank packets and cleared when its reward is
		/// taken.
		/// </summary>
		[NonSerialized]
		public Guid goldRankId = Guid.Empty;
		[NonSerialized]
		public Guid goldRankSceneId = Guid.Empty;
		[NonSerialized]
		public DateTime goldRankStartTime = DateTime.MinValue;
		[NonSerialized]
		public GoldRankType goldRankType;
		[NonSerialized]
		public Guid lastGoldRankId = Guid.Empty;
		[NonSerialized]
		public DateTime lastGoldRankStartTime = DateTime.MinValue;

		/// <summary>
		/// True from the start of a gold rank until its duration has passed.
		/// </summary>
		[DataObservable]
		public bool isPlayingGoldRank
		{
			get
			{
				if (goldRankId == Guid.Empty || !GoldRankManager.instance)
					return false;

				return Clock.UtcNow < goldRankStartTime.AddMinutes(GoldRankManager.instance.durationMinutes);
			}
		}

		#endregion

		#region Components of the game

		new public CharacterActor actor { get { return base.actor as CharacterActor; } }

		new public CharController controller
		{
			get { return base.controller as CharController; }
			set { base.controller = value; }
		}

		new public Player player
		{
			get { return base.player as Player; }
			set { base.player = value; }
		}

		[DataObservable]
		new public ItemBag itemInventory
		{
			get { return base.itemInventory as ItemBag; }
			set { base.itemInventory = value; }
		}

		new public ItemEquipments itemEquipments { get { return _itemEquipments as ItemEquipments; } }

		public PlayerController playerController { get { return controller as PlayerController; } }
		public MonsterController monsterController { get { return controller as MonsterController; } }

		public PathMoverBase pathMover { get { return actor ? actor.pathMover : null; } }

		/// <summary>
		/// The pet equipped in the pet slot, if it has an instance.
		/// </summary>
		public Pet pet
		{
			get
			{
				var itemPet = itemEquipments ? itemEquipments.GetItem(EquipSlot.Pet) as ItemPet : null;
				return itemPet ? itemPet.petInstance : null;
			}
		}

		/// <summary>
		/// HP and MP. From the network only the saved points are taken, so the live container
		/// keeps its links and affectors.
		/// </summary>
		[NetworkData((byte)NetworkData.Points, true)]
		[DataObservable]
		public PointContainer2 pointContainer
		{
			get { return mPointContainer; }
			set
			{
				if (value == null || value == mPointContainer)
					return;

				mPointContainer.HP = value.HP;
				mPointContainer.MP = value.MP;
			}
		}

		[NetworkData((byte)NetworkData.Level)]
		private float savedLevel
		{
			get { return levelContainer ? levelContainer.Level : 0f; }
			set
			{
				if (levelContainer)
					levelContainer.Level = value;
			}
		}

		[NetworkData((byte)NetworkData.EXP)]
		private float savedEXP
		{
			get { return levelContainer ? levelContainer.EXP : 0f; }
			set
			{
				if (levelContainer)
					levelContainer.EXP = value;
			}
		}

		#endregion

		#region Kind

		public bool isPlayer { get { return playerController; } }
		public bool isMonster { get { return monsterController; } }
		public bool isSelfPlayer { get { return playerController && playerController.isSelfPlayer; } }
		public bool isSimulating { get { return playerController && playerController.isSimulating; } }

		public virtual bool isPet { get; set; }
		public virtual bool isNPC { get; set; }

		[NetworkData((byte)NetworkData.IsValidName, false, false, false, NETWORK_FLAG_NAME)]
		[DataObservable]
		public bool isValidName
		{
			get { return mIsValidName; }
			set { this.CheckUpdateData(nameof(isValidName), ref mIsValidName, value); }
		}

		/// <summary>
		/// The server's verdict on a saved name comes with the answer to its save: the name is
		/// valid when the update succeeded, not when it was refused as not unique or not allowed.
		/// </summary>
		public override void OnPreReceive(ResponsePacket response)
		{
			base.OnPreReceive(response);

			var update = response.packetData as UpdateTInstanceResponse;
			if (update != null && response.errorCode == NetworkErrorCode.OK && networkDataStatus.networkSavingFlags.Contains(NETWORK_FLAG_NAME))
				isValidName = update.Result == TInstanceUpdateResult.Success;
		}

		public PKDifficulty pkDifficulty
		{
			get { return PKManager.instance ? PKManager.instance.GetPKDifficulty(this) : PKDifficulty.None; }
		}

		public int pkGrade
		{
			get { return PKManager.instance ? PKManager.instance.GetPKGrade(this) : 0; }
		}

		#endregion

		#region Status

		[DataObservable]
		public CharacterStatus status
		{
			get { return mStatus; }
			set
			{
				var oldStatus = mStatus;
				if (this.CheckUpdateData(nameof(status), ref mStatus, value))
					onChangeStatus.Invoke(this, oldStatus);
			}
		}

		/// <summary>
		/// Ends a temporary status such as paralysis.
		/// </summary>
		public void ResetStatus()
		{
			status = CharacterStatus.Normal;
		}

		public bool isMovableStatus { get { return status == CharacterStatus.Normal; } }

		public bool isMovable
		{
			get { return isMovableStatus && (!controller || controller.isMovable); }
		}

		#endregion

		#region Debug

		public bool showDebugString
		{
			get { return showAllDebugString || (showSelfDebugString && isSelfPlayer); }
		}

		[DataObservable]
		public string debugString
		{
			get { return mDebugString; }
			set { this.CheckUpdateData(nameof(debugString), ref mDebugString, value); }
		}

		#endregion

		#region Currency

		/// <summary>
		/// Kept only in encrypted form, like the player's money.
		/// </summary>
		[DataObservable]
		[NetworkData((byte)NetworkData.Gold)]
		public ulong gold
		{
			get { return CryptionManager.ToUInt64(mGold); }
			set
			{
				var before = gold;
				if (before == value)
					return;

				if (isSelfPlayer && CurrencyManager.instance)
					CurrencyManager.instance.PlayCurrencySound(CurrencyType.Gold, value > before);

				mGold = CryptionManager.Encrypt(value);
				this.UpdateData(nameof(gold), value);
				this.MakeDirty(0f);
			}
		}

		/// <summary>
		/// Gold is the character's own; CC and money belong to its player.
		/// </summary>
		public ulong GetCurrencyCount(CurrencyType currencyType)
		{
			switch (currencyType)
			{
				case CurrencyType.Gold:
					return gold;
				case CurrencyType.CC:
					return player ? (ulong)Mathf.Max(0, player.cc) : 0;
				case CurrencyType.Money:
					return player ? (ulong)Mathf.Max(0, player.money) : 0;
			}
			return 0;
		}

		public void SetCurrencyCount(CurrencyType currencyType, ulong currencyCount, string shortMessage = "", string fullMessage = "", params string[] logValues)
		{
			var oldCount = GetCurrencyCount(currencyType);

			switch (currencyType)
			{
				case CurrencyType.Gold:
					gold = currencyCount;
					break;
				case CurrencyType.CC:
					if (!player)
						return;
					player.cc = (int)System.Math.Min(currencyCount, int.MaxValue);
					break;
				case CurrencyType.Money:
					if (!player)
						return;
					player.money = (int)System.Math.Min(currencyCount, int.MaxValue);
					break;
				default:
					LogMon.LogError("Character.SetCurrencyCount() error : Character (" + debugInfo + ") can't hold currency (" + currencyType + ") !!!");
					return;
			}

			if (useSystemLog && !string.IsNullOrEmpty(shortMessage))
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, shortMessage, fullMessage, logValues)
					.AddLogValue("CurrencyType", currencyType.ToString())
					.AddLogValue("OldCount", oldCount.ToString())
					.AddLogValue("NewCount", currencyCount.ToString());
			}
		}

		#endregion

		#region Progress

		[DataObservable]
		public int dungeonLevel
		{
			get { return mDungeonLevel; }
			set { this.CheckUpdateData(nameof(dungeonLevel), ref mDungeonLevel, value); }
		}

		[DataObservable]
		public int dungeonMasterLevel
		{
			get { return mDungeonMasterLevel; }
			set { this.CheckUpdateData(nameof(dungeonMasterLevel), ref mDungeonMasterLevel, value); }
		}

		/// <summary>
		/// The dungeon scene the character hunts in, kept when it goes back to town.
		/// </summary>
		[NetworkData((byte)NetworkData.HuntingSceneId)]
		[DataObservable]
		public Guid huntingSceneId
		{
			get { return mHuntingSceneId; }
			set
			{
				if (this.CheckUpdateData(nameof(huntingSceneId), ref mHuntingSceneId, value))
					this.MakeDirty(0f);
			}
		}

		public Guid lastDungeon { get { return huntingSceneId; } }

		[NetworkData((byte)NetworkData.DollPoint)]
		[DataObservable]
		public int dollPoint
		{
			get { return mDollPoint; }
			set
			{
				if (this.CheckUpdateData(nameof(dollPoint), ref mDollPoint, value))
					this.MakeDirty(0f);
			}
		}

		public LevelFactor GetLevelFactor(int level)
		{
			if (level < 1 || level > levelFactors.Count)
				return null;

			return levelFactors[level - 1];
		}

		public int GetMaxLevel()
		{
			return levelFactors.Count;
		}

		/// <summary>
		/// The level whose experience span holds exp; past the last one, the last level.
		/// </summary>
		public int ExpToLevel(int exp)
		{
			for (int i = 0; i < levelFactors.Count; ++i)
			{
				if (exp < levelFactors[i].MaxEXP)
					return i + 1;
			}
			return levelFactors.Count;
		}

		/// <summary>
		/// Looks the factor up in the live stats, then the points, then the level.
		/// </summary>
		public bool GetFactorValue(Factor factor, out float value)
		{
			if (factorContainer.HasValue(factor))
			{
				value = factorContainer.GetValue(factor);
				return true;
			}

			if (pointContainer.HasValue(factor))
			{
				value = pointContainer.GetValue(factor);
				return true;
			}

			if (levelContainer && levelContainer.HasValue(factor))
			{
				value = levelContainer.GetValue(factor);
				return true;
			}

			value = 0f;
			return false;
		}

		/// <summary>
		/// Counts a monster killed: the hunting stats, the boss gauge of its scene (raised by the
		/// dungeon office's boss point upgrade) and the dungeon office's monster points.
		/// </summary>
		public void AddKillCount(Character monster, int count = 1)
		{
			if (!monster || count <= 0)
				return;

			huntingStats.AddKillCount(monster.templateId, count);

			var scene = monster.actor && monster.actor.scene ? monster.actor.scene : (actor ? actor.scene : null);
			if (!scene)
				return;

			var sceneTemplate = scene.template as Scene;
			if (sceneTemplate)
				scene = sceneTemplate;

			var monsterController = monster.monsterController;
			if (!monsterController || !monsterController.isBoss)
			{
				int bossPoint = Mathf.RoundToInt(count * (1f + dungeonOffice.upgradeValue.bossPoint));
				bool justFilled;
				sceneData.AddBossPoint(scene, bossPoint, out justFilled);
			}

			dungeonOffice.AddMonsterKillCount(scene.templateId, count);
		}

		#endregion

		#region Hot time

		[NetworkData((byte)NetworkData.HotTimeCount)]
		[DataObservable]
		public int hotTime_Count
		{
			get { return mHotTimeCount; }
			set
			{
				if (this.CheckUpdateData(nameof(hotTime_Count), ref mHotTimeCount, value))
					this.MakeDirty(0f);
			}
		}

		/// <summary>
		/// Local time of the last hot time bought; the count starts again on a new day.
		/// </summary>
		[NetworkData((byte)NetworkData.HotTimeStartTime)]
		[DataObservable]
		public DateTime hotTime_StartTime
		{
			get { return mHotTimeStartTime; }
			set
			{
				if (this.CheckUpdateData(nameof(hotTime_StartTime), ref mHotTimeStartTime, value))
					this.MakeDirty(0f);
			}
		}

		public bool isPlayingHotTime { get { return hotTimerSignal.isPlaying; } }

		/// <summary>
		/// Starts or extends the hot time and counts one more bought today.
		/// </summary>
		public void AddHotTimer(float duration)
		{
			hotTimerSignal.AddSignalTime(duration, this, false);

			hotTime_Count = hotTime_Count + 1;
			hotTime_StartTime = Clock.Now;

			if (useSystemLog)
				this.AddSystemLog(NetworkSystemLogLevel.Information, "HotTime.Add", string.Empty, "Duration", duration.ToString(), "Count", hotTime_Count.ToString());
		}

		public void ResetHotTimeCount()
		{
			hotTime_Count = 0;
		}

		#endregion

		#region Timed effects

		/// <summary>
		/// PK protection: while it runs, players can't attack each other. Without reset the time is
		/// added to what is left.
		/// </summary>
		public void AddPKTime(float seconds, bool reset = false)
		{
			pkTimerSignal.AddSignalTime(seconds, this, reset);
		}

		public void AddOracleEyeTime(float seconds, bool reset = false)
		{
			oracleEyeTimerSignal.AddSignalTime(seconds, this, reset);

			onChangeOracleEye.Invoke(this);
		}

		#endregion

		#region Pets

		[NetworkData((byte)NetworkData.PetFoodId)]
		[DataObservable]
		public virtual Guid petFoodId
		{
			get { return mPetFoodId; }
			set
			{
				if (this.CheckUpdateData(nameof(petFoodId), ref mPetFoodId, value))
				{
					this.UpdateData(nameof(petFood), petFood);
					this.MakeDirty(0f);
				}
			}
		}

		/// <summary>
		/// The food chosen for the pets, or the default food when none was chosen.
		/// </summary>
		[DataObservable]
		public ItemPetFood petFood
		{
			get
			{
				var itemManager = ItemManager.instance;
				if (!itemManager)
					return null;

				var id = petFoodId;
				if (id == Guid.Empty)
					return itemManager.defaultPetFood;

				return itemManager.GetTemplate(id) as ItemPetFood;
			}
		}

		/// <summary>
		/// Number of incubator slots bought.
		/// </summary>
		[NetworkData((byte)NetworkData.MaxIncubatorSlots)]
		[DataObservable]
		public int maxIncubatorSlots
		{
			get { return _maxIncubatorSlots; }
			set
			{
				if (this.CheckUpdateData(nameof(maxIncubatorSlots), ref _maxIncubatorSlots, value))
				{
					this.MakeDirty(0f);
					onChangeIncubatorSlots.Invoke(this);
				}
			}
		}

		/// <summary>
		/// Number of incubator slots in use: the pets in the inventory sitting in an incubator.
		/// </summary>
		[DataObservable]
		public int incubatorSlots { get { return mIncubatorSlots; } }

		public void RefreshIncubatorSlots()
		{
			int count = 0;
			if (itemInventory)
			{
				for (int i = 0; i < itemInventory.slotCount; ++i)
				{
					var itemPet = itemInventory.GetItem(i) as ItemPet;
					if (itemPet && itemPet.petInstance && itemPet.petInstance.incubator)
						++count;
				}
			}

			if (this.CheckUpdateData(nameof(incubatorSlots), ref mIncubatorSlots, count))
				onChangeIncubatorSlots.Invoke(this);
		}

		/// <summary>
		/// Buys the next incubator slot at the price listed for it. With confirmBuy only the
		/// confirmation is opened; its OK button buys.
		/// </summary>
		public bool BuyIncubatorSlot(bool confirmBuy)
		{
			var characterManager = CharacterManager.instance;
			if (!characterManager || !characterManager.incubatorSlotPrices)
				return false;

			if (maxIncubatorSlots >= characterManager.maxIncubatorSlots)
				return false;

			var price = characterManager.incubatorSlotPrices.GetCurrency(maxIncubatorSlots, true);
			if (price == null)
				return false;

			if (confirmBuy)
			{
				var dlg = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
				dlg.title = "Dialog/Incubator/BuySlot/Title";
				dlg.text = "Dialog/Incubator/BuySlot/Message";

				if (price.isValid)
				{
					dlg.item = price.currencyItem;
					dlg.itemCount = price.currencyCount;
				}

				dlg.AddLabelButton("Button/Cancel", true);
				dlg.AddLabelButton("Button/OK", false, OnConfirmBuyIncubatorSlot);

				return true;
			}

			if (!Currency.HasEnough(this, price))
			{
				if (CurrencyManager.instance)
					CurrencyManager.instance.PlayNotEnoughCurrency(price);
				return false;
			}

			if (!Currency.DecreaseCurrency(this, price, 1, "Character.BuyIncubatorSlot", string.Empty,
				"Price", price.ToString(),
				"SlotCount", (maxIncubatorSlots + 1).ToString()))
			{
				return false;
			}

			maxIncubatorSlots = maxIncubatorSlots + 1;
			return true;
		}

		void OnConfirmBuyIncubatorSlot(DialogBase dlg, object arg)
		{
			// The dialog stays open when the purchase fails.
			if (BuyIncubatorSlot(false))
				dlg.CloseDialog();
		}

		#endregion

		#region Bags

		public ItemBag GetItemBag(ItemBagType itemBagType)
		{
			switch (itemBagType)
			{
				case ItemBagType.ItemInventory:
					return itemInventory;
				case ItemBagType.HuntingBag:
					return huntingBag;
				case ItemBagType.Storage:
					return itemStorage;
				case ItemBagType.TrashBag:
					return trashBag;
			}
			return null;
		}

		/// <summary>
		/// A child bag named after the bag type, or for the trash bag, the one marked as trash.
		/// </summary>
		ItemBag FindItemBag(ItemBagType itemBagType)
		{
			var bags = GetComponentsInChildren<ItemBag>(true);
			for (int i = 0; i < bags.Length; ++i)
			{
				if (bags[i].bagName == itemBagType.ToString())
					return bags[i];
				if (itemBagType == ItemBagType.TrashBag && bags[i].isTrashBag)
					return bags[i];
			}
			return null;
		}

		/// <summary>
		/// Moves what was gathered in the hunting bag into the inventory, until the inventory is
		/// full. Returns the number of items moved.
		/// </summary>
		public int TransferItems()
		{
			if (!huntingBag || !itemInventory)
				return 0;

			int moved = 0;
			var items = new List<NorneFen.GDK.Item>(huntingBag.slots);
			for (int i = 0; i < items.Count; ++i)
			{
				var item = items[i] as Item;
				if (!item)
					continue;

				if (!itemInventory.CanAddItem(item))
				{
					UIManager.instance.AddPopupMessage(itemInventory.messageErrorItemBagSlot, -1f);
					break;
				}

				// The bag takes the item out of the hunting bag, or stacks its count on what is
				// already held.
				if (!itemInventory.AddItem(item, true, null, "TransferItems"))
					break;

				++moved;
			}

			return moved;
		}

		#endregion

		#region Shop

		/// <summary>
		/// Buys itemCount bundles of the price's items at the price's count (the whole cost). An
		/// IAP price starts the store purchase and the items come with SuccessBuyItem once it is
		/// paid.
		/// </summary>
		public bool BuyItem(Item item, int itemCount, ItemPrice itemPrice)
		{
			if (!item || itemCount <= 0 || itemPrice == null)
				return false;

			if (itemPrice.currencyType == CurrencyType.IAP)
			{
				if (!IAPManager.instance || string.IsNullOrEmpty(itemPrice.productId))
					return false;

				IAPManager.instance.PlayPurchase(itemPrice.productId);
				return true;
			}

			int totalCount = itemCount * Mathf.Max(1, itemPrice.itemCount);
			if (!itemInventory || !itemInventory.CanIncreaseItemCount(item.templateId, totalCount))
			{
				UIManager.instance.AddPopupMessage(itemInventory ? itemInventory.messageErrorItemBagSlot : "Popup/Message/Inventory/ErrorNoSlot", -1f);
				return false;
			}

			if (!Currency.HasEnough(this, itemPrice))
			{
				if (CurrencyManager.instance)
					CurrencyManager.instance.PlayNotEnoughCurrency(itemPrice);
				return false;
			}

			if (!Currency.DecreaseCurrency(this, itemPrice, 1, "BuyItem", string.Empty, "Item", item.debugInfo, "ItemCount", totalCount.ToString()))
				return false;

			return SuccessBuyItem(item, itemCount, itemPrice);
		}

		/// <summary>
		/// Hands over items already paid for. They always go in, over the slot limit if need be.
		/// </summary>
		public bool SuccessBuyItem(Item item, int itemCount, ItemPrice itemPrice)
		{
			if (!item || itemCount <= 0 || !itemInventory || !ItemManager.instance)
				return false;

			int totalCount = itemCount * Mathf.Max(1, itemPrice != null ? itemPrice.itemCount : 1);

			var newItem = ItemManager.instance.CreateInstance(item.templateId, Guid.NewGuid()) as Item;
			if (!newItem)
			{
				LogMon.LogError("Character.SuccessBuyItem() error : can't create Item (" + item.debugInfo + ") !!!");
				return false;
			}
			newItem.itemCount = totalCount;
			newItem.SetupItem(true);

			// Through the bag's filters first, so bought currency becomes the balance it stands
			// for; what finds no room still goes in, past the last slot.
			bool added = itemInventory.AddItem(newItem, true, null, "BuyItem");
			if (newItem.itemCount > 0 && newItem.itemBag != itemInventory)
				added = itemInventory.AddItemForce(newItem, false, null, "BuyItem", true) || added;

			if (!added)
			{
				LogMon.LogError("Character.SuccessBuyItem() error : Character (" + debugInfo + "), Item (" + newItem.debugInfo + ") AddItemForce() failed !!!");
				ItemManager.instance.RemoveInstance(newItem);
				return false;
			}

			if (useSystemLog)
			{
				this.AddSystemLog(NetworkSystemLogLevel.Information, "BuyItem.Success", string.Empty, "ItemCount", totalCount.ToString(), "Price", itemPrice != null ? itemPrice.ToString() : string.Empty)
					.AddLogValues(item, "Item");
			}

			return true;
		}

		#endregion

		#region Friends

		/// <summary>
		/// Takes the reward of a friends level the player has reached and not yet taken.
		/// </summary>
		public bool ReceiveRewardFriendsList(int friendsLevel)
		{
			if (!player || !SNSManager.instance)
				return false;

			if (!player.CanReceiveFriendsLevelReward(friendsLevel))
				return false;

			var reward = SNSManager.instance.GetReward(friendsLevel);
			if (reward == null)
				return false;

			if (!reward.ReceiveReward(this))
				return false;

			player.SetRewardedFriendsLevel(friendsLevel);
			return true;
		}

		#endregion

		#region Auto items

		/// <summary>
		/// Whether any auto slot has a shortcut bar to use.
		/// </summary>
		public bool autoItemSlots
		{
			get { return autoItemSlot1.shortcutSlots || autoItemSlot2.shortcutSlots || autoItemSlot3.shortcutSlots; }
		}

		/// <summary>
		/// HP potions held, as a share of the most that can be held.
		/// </summary>
		public float hpPotionRateValue
		{
			get
			{
				float maxCount = factorContainer.PotionCount;
				if (maxCount <= 0f)
					return 0f;

				return Mathf.Clamp01(autoItemSlot1.totalCount / maxCount);
			}
		}

		/// <summary>
		/// While the player hunts on its own, HP and MP potions and the portal are used when the
		/// points drop to their slot's rate.
		/// </summary>
		void UpdateAutoItems()
		{
			if (!playerController || !playerController.isPlayingGame || !playerController.isPlayingAuto || playerController.isSimulating)
				return;

			if (status != CharacterStatus.Normal || !actor || !actor.scene || actor.scene.sceneOptions.isTown)
				return;

			autoItemSlot1.Check(pointContainer.HPRate);
			autoItemSlot2.Check(pointContainer.MPRate);
			autoItemSlot3.Check(pointContainer.HPRate);
		}

		#endregion

		#region Combat

		public float attackRange { get { return factorContainer.AttackRange; } }

		public float attackAnimSpeed { get { return factorContainer.AttackSpeed; } }

		/// <summary>
		/// Centre distance at which the target can be hit: the attack range between the two
		/// bodies.
		/// </summary>
		public float GetAttackableDistance(Actor target)
		{
			float distance = attackRange + (actor ? actor.scaledRadius : 0f);
			if (target)
				distance += target.scaledRadius;
			return distance;
		}

		public Vector3 GetAttackablePosition(Actor target)
		{
			if (!target)
				return position;

			var direction = position - target.position;
			direction.y = 0f;
			if (direction == Vector3.zero)
				direction = target.rotation * Vector3.forward;

			return target.position + direction.normalized * (GetAttackableDistance(target) * APPROACH_DISTANCE_SCALE);
		}

		public bool IsInAttackableRange(Actor target, bool hitRange = false)
		{
			if (!target)
				return false;

			float distance = NorneFen.Math.DistanceXZ(position - target.position);
			return distance <= GetAttackableDistance(target) * (hitRange ? hitRangeScale : 1f);
		}

		public bool IsInPickupRange(Actor target)
		{
			if (!target)
				return false;

			float distance = NorneFen.Math.DistanceXZ(position - target.position);
			return distance <= pickupRange + target.scaledRadius + (actor ? actor.scaledRadius : 0f);
		}

		/// <summary>
		/// Nothing blocks the line to the target; without a path mover nothing can.
		/// </summary>
		public bool IsVisible(Vector3 target, float radius = 0f)
		{
			var mover = pathMover;
			return !mover || mover.IsVisible(target, radius);
		}

		/// <summary>
		/// checkStatus: the target is a living, targettable character of the other side in the same
		/// scene. checkRange and checkVisibility add the attack range and the line of sight.
		/// </summary>
		public virtual bool IsAttackable(Actor target, bool checkStatus = true, bool checkRange = true, bool checkVisibility = true)
		{
			if (!target || !target.character || target == actor)
				return false;

			var targetCharacter = target.character;

			if (checkStatus)
			{
				if (targetCharacter.status == CharacterStatus.Dead)
					return false;

				if (!target.scene || !actor || target.scene != actor.scene || target.unTargettable)
					return false;

				if (targetCharacter.isPet || targetCharacter.isNPC)
					return false;

				if (isMonster && targetCharacter.isMonster)
					return false;
			}

			if (checkRange && !IsInAttackableRange(target))
				return false;

			if (checkVisibility && !IsVisible(target.position, target.scaledRadius))
				return false;

			return true;
		}

		/// <summary>
		/// A target standing inside the two bodies is pushed back out to where they touch.
		/// </summary>
		public bool NeedPush(Actor target, ref Vector3 pushTarget)
		{
			if (!target || !actor)
				return false;

			float touching = actor.scaledRadius + target.scaledRadius;
			var direction = target.position - position;
			direction.y = 0f;
			if (direction.magnitude >= touching * PUSH_DISTANCE_SCALE)
				return false;

			if (direction == Vector3.zero)
				direction = actor.rotation * Vector3.forward;

			pushTarget = position + direction.normalized * touching;
			pushTarget.y = target.position.y;
			return true;
		}

		/// <summary>
		/// A skill effect that lowers any of the target's values is shortened by its debuff
		/// defense, a percentage, as stuns are.
		/// </summary>
		public float AdjustSkillDuration(SkillFactorValueContainer factor, float duration)
		{
			if (factor == null || factorContainer.DebuffDefense <= 0f)
				return duration;

			bool isDebuff = false;
			for (int i = 0; i < factor.enumValues.Length; ++i)
			{
				if (factor.HasValue(i) && factor.GetValue(i) < 0f)
				{
					isDebuff = true;
					break;
				}
			}

			if (!isDebuff)
				return duration;

			return Mathf.Max(0f, duration * (1f - factorContainer.DebuffDefense * 0.01f));
		}

		/// <summary>
		/// Without a point value the attacker only gets onto the aggro list, as when it dashes at
		/// the character.
		/// </summary>
		public void AddAggroPoint(Actor attacker, float aggroPoint = 1f)
		{
			if (!attacker || !attacker.character || attacker.character == this)
				return;

			aggroList.AddAggro(attacker.character, aggroPoint);
		}

		/// <summary>
		/// Aggro worth the given seconds: what the aggro list wears off in that time.
		/// </summary>
		public void AddAggroTime(Actor attacker, float seconds)
		{
			AddAggroPoint(attacker, aggroList.aggroDecreaseScale * pointContainer.MaxHP * seconds);
		}

		/// <summary>
		/// Called on the attacker for each hit it lands; the character's own reactions go here.
		/// </summary>
		public virtual void OnDamage(Character target, ref Damage damage)
		{
		}

		/// <summary>
		/// Called on the damaged character for each hit with an attacker: listeners hear of it and
		/// the controller may strike back.
		/// </summary>
		public virtual void OnDamaged(Character attacker, ref Damage damage)
		{
			onDamaged.Invoke(this, damage);

			if (controller)
				controller._Damaged(attacker, damage);
		}

		#endregion

		#region Items on the ground

		/// <summary>
		/// Picks an item up from the ground into the hunting bag, or the inventory without one.
		/// isLast marks the last item of one drop.
		/// </summary>
		public bool PickupItem(Item item, bool isLast = true)
		{
			if (!item || !item.canPickup)
				return false;

			var bag = huntingBag ? huntingBag : itemInventory;
			if (!bag || !bag.CanAddItem(item))
				return false;

			int itemCount = item.itemCount;
			Guid splitFrom = item.splitFrom;
			float droppedTime = item.droppedTime;

			// Off the ground before it goes in, since a stacked item is used up by the bag; the bag
			// takes its actor out of the scene.
			item.canPickup = false;
			item.droppedTime = -1f;
			if (!bag.AddItem(item, true, null, "PickupItem"))
			{
				item.droppedTime = droppedTime;
				item.canPickup = true;
				return false;
			}

			onPickupItem.Invoke(item, splitFrom, itemCount);

			// Bags saved with their items are saved at once after the last item of a drop, so the
			// whole drop is stored together.
			if (isLast && ItemManager.instance && ItemManager.instance.useItemContainerAsSubData)
				bag.MakeDirty(0f);

			return true;
		}

		/// <summary>
		/// Picks up what killCount monsters of the scene would drop, as a simulated hunt does.
		/// Items that don't fit are thrown away.
		/// </summary>
		public void PickupItems(Scene scene, int killCount)
		{
			if (!scene)
				return;

			for (int kill = 0; kill < killCount; ++kill)
			{
				var monster = scene.GetRandomMonster();
				if (!monster)
					continue;

				var items = new List<Item>(monster.SpawnDropItems(this, 1f, scene));
				for (int i = 0; i < items.Count; ++i)
				{
					var item = items[i];
					item.dropperTemplateId = monster.character.templateId;
					item.canPickup = true;
					if (!PickupItem(item, i == items.Count - 1))
						item.Trash(this, ItemStatus.Dropped, NetworkSystemLogLevel.Information, "Simulation.Pickup", string.Empty, "Character", debugInfo);
				}
			}
		}

		/// <summary>
		/// Throws the items on the ground around the character, one after another. With toKiller
		/// the killer owns them and picks them up when they land; with inTurn each falls a little
		/// after the one before.
		/// </summary>
		public void DropItems(Character killer, bool toKiller, bool inTurn, List<Item> items)
		{
			if (items == null || items.Count == 0)
				return;

			var scene = actor ? actor.scene : null;
			var sceneRes = scene ? scene.sceneRes : null;

			for (int i = 0; i < items.Count; ++i)
			{
				var item = items[i];
				if (!item || !item.actor)
					continue;

				item.canPickup = true;
				item.actor.scene = scene;

				var from = position;
				var to = sceneRes ? sceneRes.GetRandomPosition(from, item.dropRadius) : from;
				float delay = inTurn ? i * 0.1f : 0f;

				item.actor.Drop(from, to, toKiller ? killer : null, delay, i == items.Count - 1);
			}
		}

		#endregion

		#region Positions

		/// <summary>
		/// The position counts as valid when the scene's access point can be reached from it, or
		/// without one, when it is walkable.
		/// </summary>
		public IEnumerator ProcessIsValidPosition(IsReachableResult result)
		{
			result.isReachable = true;

			var mover = pathMover;
			var sceneRes = actor ? actor.sceneRes : null;
			if (!mover || !sceneRes)
				yield break;

			if (sceneRes.accessPoint)
				yield return mover.ProcessIsReachable(position, sceneRes.accessPoint.position, result);
			else
				result.isReachable = sceneRes.IsWalkable(position);
		}

		#endregion

		#region Value containers

		protected static bool IsAffector(IValueContainerBase affectee, IValueContainerBase affector)
		{
			return affectee.IsAffector(affector);
		}

		protected static ValueTimer AffectsTo(IValueContainerBase container, IValueContainerBase affectee)
		{
			return container.AffectsTo(affectee);
		}

		protected static void UnAffectsTo(IValueContainerBase container, IValueContainerBase affectee)
		{
			container.UnAffectsTo(affectee);
		}

		/// <summary>
		/// Affectors are applied in order, so the scaling buffs come last.
		/// </summary>
		void LinkContainers()
		{
			factorContainer.actor = actor;
			factorContainer.character = this;
			mPointContainer.actor = actor;
			mPointContainer.character = this;
			if (levelContainer)
				levelContainer.character = this;

			buffSkillContainer_Add.valueOp = ValueOperator.Add;
			buffSkillContainer_AddMul.valueOp = ValueOperator.AddMultiplied;

			if (baseFactorContainer)
				baseFactorContainer.AffectsTo(factorContainer);
			if (levelContainer)
				levelContainer.AffectsTo(factorContainer);
			if (itemEquipments)
			{
				if (itemEquipments.itemFactorContainer)
					itemEquipments.itemFactorContainer.AffectsTo(factorContainer);
				itemEquipments.itemOptionContainer.AffectsTo(factorContainer);
				// The options' max HP and MP add to the level's in the points.
				if (levelContainer)
					levelContainer.AffectsTo(mPointContainer);
				itemEquipments.itemOptionContainer.AffectsTo(mPointContainer);
			}
			buffSkillContainer_Add.AffectsTo(factorContainer);
			buffSkillContainer_AddMul.AffectsTo(factorContainer);

			if (basePointContainer)
				basePointContainer.AffectsTo(mPointContainer);
		}

		void UnlinkContainers()
		{
			if (baseFactorContainer)
				baseFactorContainer.UnAffectsTo(factorContainer);
			if (levelContainer)
				levelContainer.UnAffectsTo(factorContainer);
			if (itemEquipments)
			{
				if (itemEquipments.itemFactorContainer)
					itemEquipments.itemFactorContainer.UnAffectsTo(factorContainer);
				itemEquipments.itemOptionContainer.UnAffectsTo(factorContainer);
				if (levelContainer)
					levelContainer.UnAffectsTo(mPointContainer);
				itemEquipments.itemOptionContainer.UnAffectsTo(mPointContainer);
			}
			buffSkillContainer_Add.UnAffectsTo(factorContainer);
			buffSkillContainer_AddMul.UnAffectsTo(factorContainer);

			if (basePointContainer)
				basePointContainer.UnAffectsTo(mPointContainer);
		}

		#endregion

		#region Setup

		/// <summary>
		/// Components set in the inspector are kept. Bags are found by their bag name, which is the
		/// bag type's name, before the engine takes the first bag as the inventory.
		/// </summary>
		public override void SetupComponents()
		{
			if (!itemInventory)
				itemInventory = FindItemBag(ItemBagType.ItemInventory);
			if (!huntingBag)
				huntingBag = FindItemBag(ItemBagType.HuntingBag);
			if (!itemStorage)
				itemStorage = FindItemBag(ItemBagType.Storage);
			if (!trashBag)
				trashBag = FindItemBag(ItemBagType.TrashBag);
			if (!_itemEquipments)
				_itemEquipments = GetComponentInChildren<ItemEquipments>();

			base.SetupComponents();

			if (!skillEquipments)
				skillEquipments = GetComponentInChildren<SkillEquipments>();
			if (!levelContainer)
				levelContainer = GetComponentInChildren<LevelContainer>();
			if (!baseFactorContainer)
				baseFactorContainer = GetComponentInChildren<FactorContainer>();
			if (!basePointContainer)
				basePointContainer = GetComponentInChildren<PointContainer>();
			if (combatHistory == null)
				combatHistory = GetComponentInChildren<CombatHistory>();

			if (!autoItemSlot1.shortcutSlots)
				autoItemSlot1.shortcutSlots = shortcutSlotsHP;
			if (!autoItemSlot2.shortcutSlots)
				autoItemSlot2.shortcutSlots = shortcutSlotsMP;
		}

		protected override void Awake()
		{
			// Each level starts where the one before ends.
			for (int i = 0; i < levelFactors.Count; ++i)
				levelFactors[i].PrevMaxEXP = i > 0 ? levelFactors[i - 1].MaxEXP : 0f;

			aggroList.owner = this;
			sceneData.character = this;
			dungeonOffice.character = this;
			huntingStats.character = this;

			base.Awake();

			this.AddSubData(sceneData);
			this.AddSubData(dungeonOffice);
			this.AddSubData(huntingStats);

			entranceTicketTimer.container = this;
		}

		protected override void InitCharacter()
		{
			base.InitCharacter();

			LinkContainers();
		}

		protected override void ClearCharacter()
		{
			UnlinkContainers();

			aggroList.Clear();

			pkTimerSignal.ReleaseTimerSignal();
			hotTimerSignal.ReleaseTimerSignal();
			oracleEyeTimerSignal.ReleaseTimerSignal();
			dollTowerTimerSignal.ReleaseTimerSignal();
			freeEntranceTicketTimerSignal.ReleaseTimerSignal();

			base.ClearCharacter();
		}

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			mStatus = CharacterStatus.Normal;
			unbeatable = false;
			killedMonsterCount = 0;
			lastAttackTime = 0f;
			returnReason = ReturnReason.None;
			mDebugString = string.Empty;
			damageSkills.Clear();
		}

		protected override void InitSkills()
		{
			base.InitSkills();

			damageSkills.Clear();
			for (int i = 0; i < skillInstances.Count; ++i)
			{
				var skillOnDamage = skillInstances[i] as SkillOnDamage;
				if (skillOnDamage)
					damageSkills.Add(skillOnDamage);
			}
		}

		public override void ClearSkillInstances()
		{
			damageSkills.Clear();

			base.ClearSkillInstances();
		}

		/// <summary>
		/// The timed effects show as signals while their timers run.
		/// </summary>
		protected override void SetupSignals()
		{
			base.SetupSignals();

			pkTimerSignal.SetupTimerSignal(timers, signals);
			hotTimerSignal.SetupTimerSignal(timers, signals);
			oracleEyeTimerSignal.SetupTimerSignal(timers, signals);
			dollTowerTimerSignal.SetupTimerSignal(timers, signals);
			freeEntranceTicketTimerSignal.SetupTimerSignal(timers, signals);
		}

		/// <summary>
		/// A character sets up no timer of its own; an NPC sets up its upgrade timer (NPC.SetTimer).
		/// </summary>
		public override void SetTimer(Timer timer)
		{
		}

		protected override void OnChangeScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
		{
			base.OnChangeScene(sceneObject, oldScene);

			// The dungeon office upgrades follow the player into the new scene.
			if (isPlayer)
				dungeonOffice.OnChangeScene();
		}

		#endregion

		#region Unity

		protected virtual void LateUpdate()
		{
			// The containers that aren't components are recomputed here once something changed.
			factorContainer.Update();
			mPointContainer.Update();

			if (aggroList.hasAggro)
				aggroList.Update();

			UpdateAutoItems();
		}

		#endregion
	}
}
