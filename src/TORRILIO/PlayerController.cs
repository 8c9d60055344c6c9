/*
 * Drives one player character: it picks between the automatic aiInstance and the manual
 * aiInstanceManual, chooses attack targets from clicks, aggro and counterattacks, and handles
 * death (killer choice, item drops, respawn) and portal travel. It also tracks
 * player-versus-player (PK) pairings in mPKInfoDict and mPKInfoList, which AddPKTarget and
 * RemovePKTarget keep mutual by calling themselves on the opponent, and isPKing just reports
 * whether that dictionary has entries. Each frame Update clears dead clicked actors, restarts AI
 * when idle, refreshes the PK rate, picks the nearest PK candidate and writes periodic logs, then
 * LateUpdate moves the target and clicked marks. Instances are reused through the object cache, so
 * OnReturnToCache resets per-character state and InstantiateFromCache subscribes to sceneLoaded
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Analytics;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Network = NorneFen.Network;

namespace TORRILIO
{
	public class PlayerController : CharController, ITeleportee
	{
		/// <summary>
		/// Seconds ProcessDead waits after death before it tries to respawn.
		/// </summary>
		public float deadDuration = 5.0f;
		/// <summary>
		/// Icon that mapIconPrefab returns only while this controller is the self player; other
		/// players get the inherited _mapIconPrefab.
		/// </summary>
		public MapIcon _mapIconPrefab_Self;
		/// <summary>
		/// Instance ids rebuilt by BuildTargetCandidates, nearest aggro character first;
		/// ClickNextCandidate walks this list to cycle the clicked actor.
		/// </summary>
		public List<Guid> targetCandidates = new List<Guid>();

		/// <summary>
		/// Minimum seconds between two recalculations in RefreshPkRate and RefreshBasePkRate unless
		/// force is passed.
		/// </summary>
		public const float PKRATE_MIN_REFRESH_TIME = 1.0f;

		/// <summary>
		/// True makes CheckPlayAi run aiInstance, false makes it run aiInstanceManual;
		/// ToggleAutoPlay flips it and OnChangeCharacter sets it back to true for non-self players.
		/// </summary>
		private bool mIsPlayingAuto = true;
		[ComponentSelector(typeof(AIInstance))]
		public AIInstance aiInstanceManual;
		/// <summary>
		/// Cast time handed to TeleportTo by ProcessUsePortal; it becomes zero when immediate is
		/// set or when the current scene is a town.
		/// </summary>
		public float portalCastingTime = 5.0f;
		public GameObject targetMarkPrefab;
		/// <summary>
		/// Marks are created from their prefabs only for the self player in SetupMark and are moved
		/// every LateUpdate by UpdateMarks.
		/// </summary>
		private GameObject mTargetMark;
		public GameObject clickedMarkPrefab;
		private GameObject mClickedMark;

		private Player mPlayer;
		public bool editorUnbeatable = false;
		private CharacterActor mClickedActor;

		/// <summary>
		/// Set by ReturnToTown and cleared by OnEndAction once a teleport ends in a town or with no
		/// scene; while it is set, OnCounterAttack does not retarget outside PK.
		/// </summary>
		[NonSerialized]
		public bool returningToTown = false;

		/// <summary>
		/// Scratch buffer that BuildTargetCandidates fills and sorts each call, reused instead of
		/// allocating a new list.
		/// </summary>
		protected List<AggroEntry> mAggroCharacters = new List<AggroEntry>();

		/// <summary>
		/// Results of ProcessFindActor inside ProcessAttackClickedActor; every entry is disposed
		/// after it is read.
		/// </summary>
		private List<FindActorResult> mFindResults = new List<FindActorResult>();

		/// <summary>
		/// Scratch collections for ProcessUsePortal: the requested scene groups, and the scene
		/// templates that belong to them.
		/// </summary>
		HashSet<SceneGroup> mSceneGroupSet = new HashSet<SceneGroup>();
		List<Scene> mTempSceneList = new List<Scene>();

		public const float SELF_SYSTEM_LOG_DELAY = 600.0f;
		/// <summary>
		/// Starts at the full delay, so the first check in UpdateSystemLog reaches 600 at once and
		/// logs without waiting ten minutes.
		/// </summary>
		private float mSelfSystemLogTime = SELF_SYSTEM_LOG_DELAY;

		public const float DEBUG_CHECK_DELAY = 10.0f;
		/// <summary>
		/// Scaled seconds gathered by UpdateDebug since its last skill timer check.
		/// </summary>
		private float mDebugTime;

		/// <summary>
		/// Nearest player in sight chosen by UpdatePKTarget as the candidate for AttackPKTarget; it
		/// is separate from the active pairings below.
		/// </summary>
		private PlayerController mPKTarget = null;
		private bool mIsPKTargettable = false;
		/// <summary>
		/// Active PK pairings keyed by opponent; mPKInfoList holds the same PKInfo objects in
		/// insertion order so loops can index them, and both are changed together.
		/// </summary>
		private Dictionary<PlayerController, PKInfo> mPKInfoDict = new Dictionary<PlayerController, PKInfo>();
		private List<PKInfo> mPKInfoList = new List<PKInfo>();
		private float mPkRateToSelfPlayer = 0f;
		/// <summary>
		/// Time.time of the last recalculation, compared with PKRATE_MIN_REFRESH_TIME to throttle
		/// the two refresh methods.
		/// </summary>
		private float mPkRateRefreshTime = 0f;
		private float mBasePkRateRefreshTime = 0f;
		/// <summary>
		/// Set from PKManager.GetInitPkRate on each scene change and reset to 0 when the controller
		/// goes back to the cache.
		/// </summary>
		public float basePkRate = 0f;
		/// <summary>
		/// Written by RefreshBasePkRate from PKManager, or forced to 1 in full-aggro scenes.
		/// </summary>
		public float pkTargetRate = 0f;
		/// <summary>
		/// Stays 1 unless the item in autoItemSlot1 is an ItemUsable, whose pkRateScale then
		/// replaces it.
		/// </summary>
		public float hpPotionRateScale = 0f;
		public PotionRate hpPotionRate = PotionRate.Low;

		public override MapIcon mapIconPrefab
		{
			get
			{
				return isSelfPlayer ? _mapIconPrefab_Self : _mapIconPrefab;
			}
		}

		/// <summary>
		/// Only the self player's icon serves as the map pivot and rotates with it; every other
		/// player's icon does neither.
		/// </summary>
		public override bool isMapPivot
		{
			get
			{
				return isSelfPlayer;
			}
		}

		public override bool rotateMapObject
		{
			get
			{
				return isSelfPlayer;
			}
		}

		#region ITeleportee
		/// <summary>
		/// Explicit ITeleportee.name returns the Unity object name through base.name.
		/// </summary>
		string ITeleportee.name
		{
			get
			{
				return base.name;
			}
		}

		public ISceneObject sceneObject
		{
			get
			{
				return actor;
			}
		}

		public bool isTeleporting
		{
			get
			{
				return actor.currentActionType == ActionType.Teleport;
			}
		}

		/// <summary>
		/// For the self player this starts TeleportTo toward the named target in sceneId and
		/// returns true. Any other player that reaches a teleporter is handed to
		/// CharacterManager.RemoveInstance instead and false is returned.
		/// </summary>
		public bool Teleport(ITeleporter teleporter, Guid sceneId, string targetName)
		{
			LogMon.Log("PlayerController.Teleport() : sceneId (" + sceneId + ") targetName (" + targetName + ")");

			if (isSelfPlayer == false)
			{
				// Other Player Teleport

				CharacterManager.instance.RemoveInstance(character);

				return false;
			}

			TeleportTo(sceneId, targetName, true, true);

			return true;
		}
		#endregion

		/// <summary>
		/// Identity check against D.selfController; many branches below depend on it, and
		/// UpdateSelfPlayer re-runs SetupMark so the marks follow a change of that reference.
		/// </summary>
		public bool isSelfPlayer
		{
			get
			{
				return D.selfController == this;
			}
		}

		// Caching
		public Player player
		{
			get
			{
				return mPlayer;
			}
			// Same-value assignments return early, so UpdateData runs only when a different,
			// non-null Player is stored; assigning null just clears the cache.
			set
			{
				if (mPlayer == value)
					return;

				mPlayer = value;

				if (mPlayer)
					mPlayer.UpdateData();
			}
		}

		// Caching
		[DataObservable]
		public CharacterActor clickedActor
		{
			get
			{
				return mClickedActor;
			}
			// Refreshes the old actor's UI, swaps the field, then updates and refreshes the new
			// one. The clicked mark is reparented under the new actor's root, or hidden and parked
			// under this controller's root when cleared, and hasClickedActor is then pushed to
			// observers.
			set
			{
				if (mClickedActor == value)
					return;

				if (mClickedActor)
					mClickedActor.RefreshUI();

				mClickedActor = value;

				if (mClickedActor)
				{
					mClickedActor.UpdateData();

					if (mClickedMark)
					{
						mClickedMark.SetActive(true);
						mClickedMark.transform.SetParent(mClickedActor.rootTransform);
						mClickedMark.transform.localPosition = Vector3.zero;
					}

					mClickedActor.RefreshUI();
				}
				else
				{
					if (mClickedMark)
					{
						mClickedMark.SetActive(false);
						mClickedMark.transform.SetParent(rootTransform);
						mClickedMark.transform.localPosition = Vector3.zero;
					}
				}

				this.UpdateData("hasClickedActor", hasClickedActor);
			}
		}

		/// <summary>
		/// Converts the actor to bool with the same implicit conversion the setter uses for its
		/// null checks.
		/// </summary>
		[DataObservable]
		public bool hasClickedActor
		{
			get
			{
				return clickedActor;
			}
		}

		[DataObservable]
		public bool isPlayingAuto
		{
			get
			{
				return mIsPlayingAuto;
			}
		}

		/// <summary>
		/// Adds one rule to the base check: no free movement while any PK pairing is active.
		/// </summary>
		public override bool isMovable
		{
			get
			{
				if (base.isMovable == false)
					return false;

				if (isPKing)
					return false;

				return true;
			}
		}

		public bool isTestPlaying { get; set; }

		[DataObservable]
		public bool isAutoPlaying { get; set; }
		public bool isSimulating { get; set; }
		public bool isSimulatingTimeOnly { get; set; }

		/// <summary>
		/// Timestamp used instead of Clock.UtcNow for combat history and hunting records while
		/// isSimulating is set.
		/// </summary>
		public DateTime simulatingTime { get; set; }
		public Scene simulatingScene { get; set; }
		/// <summary>
		/// While simulating, combat is attributed to simulatingScene instead of the scene the base
		/// class reports; drop records, PK events and hunting history all read this.
		/// </summary>
		public override Scene combatScene
		{
			get
			{
				return isSimulating ? simulatingScene : base.combatScene;
			}
		}

		/// <summary>
		/// Creates each missing mark once from its prefab through the object cache and leaves it
		/// hidden; for any other player the existing marks are destroyed. It runs from Start, on
		/// every Unity scene load and from UpdateSelfPlayer, so a controller that stops being the
		/// self player loses its marks.
		/// </summary>
		private void SetupMark()
		{
			if (isSelfPlayer)
			{
				if (!mTargetMark && targetMarkPrefab)
				{
					mTargetMark = ObjectCacheManager.instance.Instantiate(targetMarkPrefab, rootTransform);
					mTargetMark.SetActive(false);
				}

				if (!mClickedMark && clickedMarkPrefab)
				{
					mClickedMark = ObjectCacheManager.instance.Instantiate(clickedMarkPrefab, rootTransform);
					mClickedMark.SetActive(false);
				}
			}
			else
			{
				ClearMarks();
			}
		}

		/// <summary>
		/// Returns both marks to the object cache and nulls the fields so that SetupMark can create
		/// them again later.
		/// </summary>
		private void ClearMarks()
		{
			if (mTargetMark)
			{
				ObjectCacheManager.Destroy(mTargetMark);
				mTargetMark = null;
			}

			if (mClickedMark)
			{
				ObjectCacheManager.Destroy(mClickedMark);
				mClickedMark = null;
			}
		}

		public void UpdateSelfPlayer()
		{
			SetupMark();
		}

		/// <summary>
		/// Runs from LateUpdate, after the frame's Update calls. Visibility follows the actors'
		/// bool conversion and SetActive or position writes happen only when the value differs.
		/// </summary>
		protected void UpdateMarks()
		{
			if (mTargetMark)
			{
				if (mTargetMark.activeSelf != targetActor)
					mTargetMark.SetActive(targetActor);

				if (targetActor && mTargetMark.transform.position != targetActor.position)
					mTargetMark.transform.position = targetActor.position;
			}

			if (mClickedMark)
			{
				if (mClickedMark.activeSelf != clickedActor)
					mClickedMark.SetActive(clickedActor);

				if (clickedActor && mClickedMark.transform.position != clickedActor.position)
					mClickedMark.transform.position = clickedActor.position;
			}
		}

		/// <summary>
		/// During PK the base rule is narrowed to the current targetActor, so approaching a monster
		/// while PKing returns false.
		/// </summary>
		public override bool IsMovableToward(CharacterActor targetActor)
		{
			if (base.IsMovableToward(targetActor) == false)
				return false;

			if (isPKing == false)
				return true;

			// PK 중일때는 타겟이 아니면 이동하지 않음.
			return targetActor && this.targetActor == targetActor;
		}

		/// <summary>
		/// Decides whether this player may pick actor as a target, in order: base rules, PK
		/// lock-in, monsters, existing aggro, arena, then player-versus-player limits. The first
		/// rule that matches returns, so reordering the checks changes the results.
		/// </summary>
		public override bool CanBeTarget(Actor actor)
		{
			if (base.CanBeTarget(actor) == false)
				return false;

			// PK 중일 때, 타겟이 아니면 거부한다.
			if (isPKing)
				return this.targetActor == actor;

			// Past this point only actors that are CharacterActors with a character can be
			// accepted.
			CharacterActor characterActor = actor as CharacterActor;
			if (!characterActor || !actor.character)
				return false;

			Scene scene = actor.scene;
			PlayerController playerController = actor.character.controller as PlayerController;

			// 몬스터
			if (!playerController)
			{
				// Timed monsters are exempt from the other-player aggro rule that follows.
				MonsterController monsterController = actor.character.controller as MonsterController;

				// 다른 플레이어에게 Aggro가 있는 몬스터는 타겟 불가
				if (monsterController && monsterController.isTimedMonster == false && characterActor.IsOtherPlayersTarget(this))
				{
					if (actor.debug)
						actor.PlayGameMessage("Other's Target", 5f);

					return false;
				}

				// A monster is refused when killing it would take more than 1.3 times as long as
				// it needs to kill this player. For example, a kill time of 14 seconds against a
				// death time of 10 gives 14 > 13 and is refused, while 12 seconds is accepted.
				float killTime = CombatHelper.SimulateKillTime(character, actor.character);
				float deadTIme = CombatHelper.SimulateKillTime(actor.character, character);
				if (killTime > deadTIme * 1.3f)
					return false;

				return true;
			}

			// 내게 어그로가 있는 상대는 모두 가능.
			if (character.aggroList.GetAggro(actor.character.instanceId) != null)
				return true;

			// 아레나일때는 모두 가능.
			if (scene.sceneOptions.isArena)
				return true;

			// From here the actor is another player. The self player never targets one unless it
			// already has aggro on this character or the scene is an arena; for any other
			// controller isSelfPlayer is false, so the next check only lets it target the self
			// player.
			if (D.selfController == this)
				return false;

			// 자신과 같은 유저끼리는 타겟 불가.
			if (playerController.isSelfPlayer == isSelfPlayer)
			{
				if (actor.debug)
					actor.PlayGameMessage("All Other", 5f);

				return false;
			}

			// PK 타이머 중일 때는 서로 공격 불가
			if (character.pkTimer != null && character.pkTimer.isActive)
			{
				if (actor.debug)
					actor.PlayGameMessage("PK Timer", 5f);

				return false;
			}

			// 타겟의 PK 타이머 중일 때는 공격 불가
			if (playerController.character.pkTimer != null && playerController.character.pkTimer.isActive)
			{
				if (playerController.actor.debug)
					playerController.actor.PlayGameMessage("Target PK Timer", 5f);

				return false;
			}

			// PK 제한 가능한지 여부 => 상대의 레벨, Rate 값
			if (PKManager.instance.IsAttackable(this, playerController) == false)
			{
				if (actor.debug)
					actor.PlayGameMessage("Not AttackablePK", 5f);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds mDropItems from the hunting bag: each droppable item rolls against its
		/// dropRateOnDead scaled by the scene, the killer's luck and rateScale, gold drops a share
		/// of its stack, and non-currency drops stop at a cap. The chosen items are then swapped
		/// for new clones and the scene's pkDrop may append bonus items. The returned list is the
		/// shared mDropItems field, which DropItems and CommitPKEvent_Lose read afterwards.
		/// </summary>
		public override List<Item> SpawnDropItems(Character killer, float rateScale, Scene scene = null)
		{
			// 아이템 드랍 확률 증가
			float luckFactor = 1.0f;
			// Luck counts as a percentage: a killer with Luck 20 gives a factor of 1.2.
			if (killer)
				luckFactor += killer.factorContainer.Luck / 100f;

			// 씬이 없으면 현재 씬을 사용한다.
			if (!scene)
				scene = character.actor.scene;

			// 플레이어 kill은 드랍 아이템 확률이 반으로 줄어든다.
			float playerKillRate = 1f;
			if (killer && killer.isPlayer)
				playerKillRate = 0.5f;

			int itemDropCount = 0;

			mDropItems.Clear();
			if (character.huntingBag)
			{
				// PK 아이템은 맥스 개수 제한
				int maxItemDropCount = Mathf.CeilToInt((character.huntingBag.occupiedSlots-1) * PKManager.instance.maxPKDropItemScale);

				// The cap above counts only non-currency items; with 11 occupied slots and a scale
				// of 0.3 it is ceil(10 * 0.3) = 3. The check after each add ends the loop once the
				// count reaches the cap, so a cap of 0 or below stops after the first item added,
				// currency included.
				for (int i = 0; i < character.huntingBag.slotCount; ++i)
				{
					Item item = character.huntingBag.GetItem(i) as Item;
					if (!item)
						continue;

					if (item.itemUse.inDrop == false)
						continue;

					float itemDropRateScale = 1.0f;

					if (killer)
						itemDropRateScale = SceneManager.instance.GetDropRateScale(killer, item, true);

					ItemCurrency itemCurrency = item as ItemCurrency;
					// Non-gold items drop their whole stack, so only gold can end up as a partial
					// stack further down.
					int dropCount = item.itemCount;
					if (itemCurrency)
					{
						// Currency Option이 없으면 드랍하지 않는다.
						if (scene && !scene.sceneOptions.dropCurrency)
							continue;

						if (itemCurrency.currencyType == CurrencyType.Gold)
						{
							// Gold drops a scaled portion of its count instead of rolling a
							// chance. For example, 100 gold at a scale of 0.25 drops 25, split off
							// the stack below once the drop passes, and 75 stay. The scale is then
							// reset to 1 so the portion is not reduced a second time in the rate
							// calculation.
							dropCount = Mathf.CeilToInt(itemCurrency.itemCount * itemDropRateScale);
							if (dropCount == 0)
								continue;

							itemDropRateScale = 1.0f;
						}
					}
					else
					{
						if (scene && !scene.sceneOptions.dropItems)
							continue;
					}

					// Example: dropRateOnDead 0.2, a scene scale of 1.5, a luck factor of 1.2 and
					// rateScale 1 give 0.36, and a player killer halves that to 0.18.
					float dropRate = item.dropRateOnDead * itemDropRateScale * luckFactor * rateScale;

					// Item Drop Rate 가 줄어든다.
					if (item.dropRateOnDead < 1.0f)
					{
						// Items whose base rate is 1 or more are not halved by a player kill.
						dropRate *= playerKillRate;
					}

					if (AppManager.debugMode && killer && killer.isPlayer && item.dropRateOnDead != dropRate)
					{
						LogMon.Log(string.Format("PlayerController.SpawnDropItems() : Item({0}) DropRate Changed ({1} -> {2})"
							, item.debugInfo, item.dropRateOnDead, dropRate));
					}

					// A roll above dropRate skips the item; a final dropRate of 1 or more skips
					// the roll, so for example a 0.9 item with luck 1.2 (1.08) always drops.
					float rate = UnityEngine.Random.Range(0f, 1f);
					if ((dropRate < 1.0f) && (rate > dropRate))
						continue;

					// A smaller dropCount only arises for gold, which is split by the amount
					// worked out above; every other item is added as the bag's own object.
					mDropItems.Add(dropCount < item.itemCount ? item.SplitItem(dropCount) as Item : item);

					if (itemCurrency == null)
						itemDropCount++;

					if (itemDropCount >= maxItemDropCount)
						break;
				}
			}

			// 실제 드랍할 아이템으로 교체
			for (int i = 0; i < mDropItems.Count; ++i)
			{
				// PrepareDropItem swaps each entry for a new clone and trashes the original, so
				// from here on the list holds only clones.
				mDropItems[i] = PrepareDropItem(mDropItems[i], killer);
			}

			// Entries already present are marked as non-bonus first; whatever AddDropItems appends
			// after index count is flagged as a PK bonus item.
			if (actor.scene != null && actor.scene.pkDrop != null)
			{
				int count = mDropItems.Count;

				// Provider에서 추가로 드롭되는 아이템만 PkBonus 아이템이다.
				for (int i = 0; i < count; ++i)
					mDropItems[i].isPkBonusItem = false;

				actor.scene.pkDrop.AddDropItems(mDropItems, 1.0f, rateScale, null);

				for (int i = count; i < mDropItems.Count; ++i)
					mDropItems[i].isPkBonusItem = true;
			}

			return mDropItems;
		}

		/// <summary>
		/// Creates a new instance of the same template with a fresh Guid, copies the state across
		/// and sets it up, then trashes the original with a log naming both, so the clone is what
		/// gets dropped. The log keys carry an AutoSimulation prefix when the killer is simulating.
		/// </summary>
		private Item PrepareDropItem(Item dropItem, Character killer)
		{
			// 실제 드랍할 아이템 생성

			Item item = ItemManager.instance.CreateInstance(dropItem.templateId, Guid.NewGuid()) as Item;
			item.CopyFrom(dropItem);
			item.SetupItem();

			// 원본 아이템, Trash 처리.
			dropItem.RemoveFromContainer();
			dropItem.Trash(character, ItemStatus.Dropped, Network.NetworkSystemLogLevel.Information,
				(killer && killer.isSimulating) ? "AutoSimulation.PrepareDrop.Source" : "PrepareDrop.Source", string.Empty,
				"Clone", item.debugInfo,
				"Dropper", character.debugInfo,
				"KillerInstance", killer ? killer.debugInfo : "null");

			if (character.useSystemLog)
			{
				character.AddSystemLog(Network.NetworkSystemLogLevel.Information,
					(killer && killer.isSimulating) ? "AutoSimulation.PrepareDrop.Clone" : "PrepareDrop.Clone", string.Empty)
					.AddLogValues(item, "Item")
					.AddLogValues(dropItem, "Item.Source")
					.AddLogValues(killer, "Character.Killer");
			}

			return item;
		}

		/// <summary>
		/// Picks the killer from mostAggroList in list order: the first living player wins
		/// outright, otherwise the first living non-player, and with no living entry it stays null.
		/// It then logs the death, announces the kill, grants a PK ticket for a player kill in
		/// scenes with rewardPkTickets above zero, and passes to the overload that spawns the
		/// drops.
		/// </summary>
		public void DropItems()
		{
			Character killer = null;

			// 살아있는 캐릭터 중 어그로가 가장 높은 플레이어가 킬러가 된다.
			// => 플레이어가 없으면 어그로가 가장 높은 캐릭터.

			for (int i = 0; i < character.aggroList.mostAggroList.Count; ++i)
			{
				AggroEntry aggroEntry = character.aggroList.mostAggroList[i];
				if (!aggroEntry.character)
					continue;

				if (aggroEntry.character.status == CharacterStatus.Dead)
					continue;

				if (aggroEntry.character.isPlayer)
				{
					killer = aggroEntry.character;
					break;
				}
				else
				{
					if (!killer)
						killer = aggroEntry.character;
				}
			}

			// 플레이어가 죽음 관련 기록.
			if (D.selfCharacter && D.selfCharacter.useSystemLog && character)
			{
				// The entry goes into the self character's log even when the player who died is
				// someone else.
				D.selfCharacter.AddSystemLog(Network.NetworkSystemLogLevel.Information, isSelfPlayer ? "DropItems.Self" : "DropItems.Other", string.Empty)
					.AddLogValues(actor.scene, "Scene")
					.AddLogValues(killer, "Character.Killer")
					.AddLogValues(character, "Character.Killed");
			}

			if (killer)
			{
				ConsoleManager.instance.AddMessage_KillPlayer(killer, character);

				// PKTicket를 얻는다.
				if (killer.isPlayer && actor.scene && actor.scene.rewardPkTickets > 0)
				{
					int pkTicketCount = killer.sceneData.AddPkTicket(actor.scene);

					// PKTicket 획득 기록
					if (killer.useSystemLog)
					{
						killer.AddSystemLog(Network.NetworkSystemLogLevel.Information, "PKTicket.Add", string.Empty, "Count", pkTicketCount.ToString())
							.AddLogValues(actor.scene, "Scene")
							.AddLogValues(character, "Charater.Killed");
					}

					if (killer.isSelfPlayer && ItemManager.instance.pkTicketItem)
					{
						ConsoleManager.instance.AddMessage_PickupItem(killer, ItemManager.instance.pkTicketItem, Guid.Empty, 1);
					}
				}
			}

			DropItems(killer);
		}

		/// <summary>
		/// Dumps the list last built by SpawnDropItems, one item and its count per line.
		/// </summary>
		public void DebugDropItems()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < mDropItems.Count; ++i)
			{
				sb.Append(mDropItems[i].debugInfo);
				sb.Append(" : ").Append(mDropItems[i].itemCount);
				sb.Append("\n");
			}

			LogMon.Log("PlayerController.DebugDropItems() :\n" + sb.ToString());
		}

		/// <summary>
		/// Spawns the drops first, then records the death: a player killer commits PK win and loss
		/// entries through CommitPKEvent_Lose, any other killer or none adds a plain Dead event.
		/// The base DropItems runs last, after mDropItems has been filled.
		/// </summary>
		public override void DropItems(Character killer, float rateScale = 1f, bool updateCombatHistory = true)
		{
			if (AppManager.debugMode)
				LogMon.Log(string.Format("PlayerController.DropItems() : Killer ({0}), RateScale ({1}), CombatHistory ({2})", killer ? killer.debugInfo : string.Empty, rateScale, updateCombatHistory));

			SpawnDropItems(killer, rateScale);

			// PK 전투 마일드스톤을 기록
			if (killer && killer.isPlayer)
			{
				if (updateCombatHistory)
				{
					CommitPKEvent_Lose(killer, false);
				}
			}
			else
			{
				if (updateCombatHistory && character.combatHistory)
					character.combatHistory.AddCombatEvent(killer, combatScene, CombatResult.Dead, mDropItems, false, isSimulating ? simulatingTime : Clock.UtcNow);
			}

			base.DropItems(killer, rateScale, updateCombatHistory);
		}

		/// <summary>
		/// Trashes each listed item with status Dropped and logs the killer; the list itself is
		/// left unchanged.
		/// </summary>
		public void DropItemsToTrash(List<Item> dropItems, Character killer)
		{
			// 루트 아이템 생성 및 드랍.
			for (int i = 0; i < dropItems.Count; ++i)
			{
				Item dropItem = dropItems[i];

				dropItem.Trash(character, ItemStatus.Dropped, Network.NetworkSystemLogLevel.Information, isSimulating ? "Simulation.Drop" : "Drop.TrashBag", string.Empty,
					"Killer", killer ? killer.debugInfo : string.Empty);
			}
		}

		// Portal 이름
		public string portalType { get; set; }

		// PC 변경 시 입장할 곳 지정
		public Scene autoTeleportScene { get; set; }

		/// <summary>
		/// Decides whether a hit retargets this player. During PK only a hit from a PK opponent can
		/// replace a missing or monster target. Outside PK a player target is kept against monster
		/// hits, returningToTown blocks any change, and a missing target is always replaced.
		/// Otherwise the attacker takes over when the player is not attacking or casting, the
		/// attacker is closer and the current target cannot be attacked, or when the attacker is a
		/// player.
		/// </summary>
		protected override void OnCounterAttack(CharacterActor attacker)
		{
			if (targetActor == attacker)
				return;

			if (isPKing)
			{
				// PK 중일 때 몬스터에게 Counter 공격 당할 때 => Target을 바꾸지 않는다.
				if (targetActor == null || targetActor.character.isPlayer == false)
				{
					// PK 중일 때 플레이어 Counter 공격 => Target을 바꿔준다.
					if (IsPKingWith(attacker.character.playerController))
						targetActor = attacker;
				}

				return;
			}

			// PK 중이 아닐 때

			// 현재 타겟이 플레이어일 때 => 몬스터로 바꾸지 않는다.
			if (targetActor && targetActor.character.isPlayer && attacker.character.isPlayer == false)
				return;

			if (returningToTown)
				return;

			if (targetActor == null)
			{
				if (actor.debug)
					LogMon.Log("PlayerController.CounterAttack() : TargetActor is null");

				targetActor = attacker;
			}
			else
			{
				if (actor.currentActionType != ActionType.Attack && actor.currentActionType != ActionType.Skill &&
					Vector3.Distance(character.position, attacker.position) < Vector3.Distance(character.position, targetActor.position) &&
					character.IsAttackable(targetActor, true, true, true) == false)
				{
					if (actor.debug)
						LogMon.Log("PlayerController.CounterAttack() : TargetActor is more far (Attacker (" + Vector3.Distance(character.position, attacker.position).ToString() + ") TargetActor (" + Vector3.Distance(character.position, targetActor.position) + ")");

					targetActor = attacker;
				}
				else if (attacker.character && attacker.character.isPlayer)
				{
					// PK 중이 아닐 때 => 플레이어의 지속공격은 처리하지 않는다.
					LogMon.LogWarning("PlayerController.CounterAttack() warning : (" + character.characterName + ") is not in PK, damaged from player (" + targetActor.character.characterName + " -> " + attacker.character.characterName + ") !!!");

					targetActor = attacker;
				}
			}
		}

		/// <summary>
		/// Cycles the clicked actor through living candidates, starting from targetActor: meeting
		/// it nulls clickedActor so the next living candidate is taken. With candidates A, B, C a
		/// target B gives C, a target C wraps to A, a null target gives A, and a target not in the
		/// list stays clicked. Each assignment goes through the setter with its mark and UI
		/// updates.
		/// </summary>
		public bool ClickNextCandidate()
		{
			CharacterActor candidateActor = null;

			clickedActor = targetActor;

			BuildTargetCandidates();
			for (int i = 0; i < targetCandidates.Count; ++i)
			{
				Character candidate = CharacterManager.instance.GetInstance(targetCandidates[i]) as Character;
				if (!candidate || candidate.status == CharacterStatus.Dead)
					continue;

				if (candidateActor == null)
					candidateActor = candidate.actor;

				if (clickedActor == null)
				{
					clickedActor = candidate.actor;

					break;
				}

				if (clickedActor == candidate.actor)
					clickedActor = null;
			}

			if (clickedActor == null)
				clickedActor = candidateActor;

			return clickedActor;
		}

		/// <summary>
		/// Rebuilds targetCandidates from the most-aggro characters, nearest first.
		/// </summary>
		public void BuildTargetCandidates()
		{
			targetCandidates.Clear();

			character.aggroList.GetMostAggroCharacters(mAggroCharacters);
			mAggroCharacters.Sort((a1, a2) => CompareAggro(a1, a2));

			for (int i = 0; i < mAggroCharacters.Count; ++i)
				targetCandidates.Add(mAggroCharacters[i].characterId);
		}

		/// <summary>
		/// Orders by distance from this actor; entries whose character is gone sort last at
		/// float.MaxValue, and equal distances return 0, which List.Sort does not keep in a stable
		/// order.
		/// </summary>
		private int CompareAggro(AggroEntry a1, AggroEntry a2)
		{
			Character c1 = a1.character;
			Character c2 = a2.character;

			float distance1 = c1 ? Vector3.Distance(actor.position, c1.position) : float.MaxValue;
			float distance2 = c2 ? Vector3.Distance(actor.position, c2.position) : float.MaxValue;

			if (distance1 > distance2)
				return 1;
			else if (distance1 < distance2)
				return -1;
			else
				return 0;
		}

		// ==========================================
		// Actions
		public void Respawn()
		{
			// Takes one of three paths: the scene's own respawn points, a teleport to
			// character.respawnScene, or reviving in place. The second path needs respawnScene to
			// be a valid Guid string, or the Guid constructor throws.
			if (actor.scene.sceneOptions.respawnScene)
			{
                RespawnScene(); // 같은 씬에서 리스폰 (아레나)
			}
			else if (string.IsNullOrEmpty(character.respawnScene) == false)
			{
                RespawnSceneFromRespawnPoint();  // 다른 마을로 리스폰
            }
			else
			{
                NoRespawn();    // 리스폰 정보가 없으면...
            }
		}

        // 같은 씬에서 리스폰 (아레나)
        private void RespawnScene()
        {
            character.position = actor.scene.sceneRes.GetRandomPosition();  // 씬에 저장해둔 리스폰 포인트 중 랜덤 위치
            // Points are refilled and status returns to Normal before PlayGame restarts play.
            character.pointContainer.SetFull();
            character.status = CharacterStatus.Normal;

            PlayGame(); // 자동 사냥 시작
        }

        // 다른 마을로 리스폰
        private void RespawnSceneFromRespawnPoint()
        {
            TeleportTo(new Guid(character.respawnScene), true, true);
        }

        // 리스폰 정보가 없으면...
        private void NoRespawn()
        {
            // Revives where the character lies, without moving it or calling PlayGame.
            character.pointContainer.SetFull();
            character.status = CharacterStatus.Normal;
        }

		/// <summary>
		/// Always passes false for includeNonCancellable to the base, whatever the caller asked,
		/// then halts the manual AI as well.
		/// </summary>
		public override void Stop(bool force, bool includeNonCancellable)
		{
			base.Stop(force, false);

			if (aiInstanceManual && aiInstanceManual.isPlaying)
				aiInstanceManual.Stop();
		}

		public override void StopAi(bool disableAi = true)
		{
			base.StopAi(disableAi);

			if (aiInstanceManual && aiInstanceManual.isPlaying)
				aiInstanceManual.Stop();
		}

		/// <summary>
		/// Keeps at most one AI running: with AI disabled both stop, a dead character stops AI, a
		/// teleport leaves things unchanged, and otherwise mIsPlayingAuto picks aiInstance or
		/// aiInstanceManual and stops the other. Update calls it on each idle frame, OnChangeStatus
		/// after revival and ToggleAutoPlay after a flip.
		/// </summary>
		public override void CheckPlayAi()
		{
			if (isEnabledAi == false)
			{
				if (aiInstanceManual.isPlaying)
					aiInstanceManual.Stop();

				if (aiInstance.isPlaying)
					aiInstance.Stop();

				return;
			}

			if (character.status == CharacterStatus.Dead)
			{
				StopAi();
				return;
			}

			if (character.actor.currentActionType == ActionType.Teleport)
			{
				return;
			}

			if (isPlayingAuto)
			{
				if (aiInstanceManual && aiInstanceManual.isPlaying)
					aiInstanceManual.Stop();

				if (aiInstance && !aiInstance.isPlaying)
				{
					if (actor.debug)
						LogMon.Log("PlayerController.CheckPlayAi () : " + character.characterName);

					aiInstance.Play();
				}
			}
			else
			{
				if (aiInstance && aiInstance.isPlaying)
					aiInstance.Stop();

				if (aiInstanceManual && !aiInstanceManual.isPlaying)
				{
					if (actor.debug)
						LogMon.Log("PlayerController.CheckPlayAi () : " + character.characterName);

					aiInstanceManual.Play();
				}
			}
		}

		[DataFunction]
		public void TestAttack()
		{
			actor.TestExecute(ActionType.Attack, null, null);
		}

		/// <summary>
		/// Flips the mode, clears attack skills and any pending click search, and lets CheckPlayAi
		/// swap the AIs. Turning auto off also drops the target unless an attack is running and
		/// cancels a Move, so the character stands still; the new value is then pushed to
		/// observers.
		/// </summary>
		[DataFunction]
		public void ToggleAutoPlay()
		{
			if (!aiInstance)
				return;

			mIsPlayingAuto = !mIsPlayingAuto;
			ClearAttackSkills();
			CancleAttackClickedActor();

			CheckPlayAi();

			// 자동 전투가 꺼지면 움직이지 않음.
			if (isPlayingAuto == false)
			{
				if (actor.currentActionType != ActionType.Attack)
					targetActor = null;

				// Move 는 취소시킨다.
				if (actor.currentActionType == ActionType.Move)
					actor.ClearActions(false, false);
			}

			this.UpdateData("isPlayingAuto", isPlayingAuto);
		}

		/// <summary>
		/// With nothing clicked it starts ProcessAttackClickedActor to find a nearby monster; with
		/// a clicked actor that is not already the target it starts AI and moves the click into
		/// targetActor. A dead character or an active PK ignores the button.
		/// </summary>
		[DataFunction]
		public void AttackClickedActor()
		{
			if (character.status == CharacterStatus.Dead)
				return;

			// PK 중에는 무시.
			if (isPKing)
				return;

			if (isSelfPlayer && AnalyticsManager.instance)
				AnalyticsManager.instance.LogEvent("Button", "AttackClicked", actor.scene ? actor.scene._templateName : string.Empty);

			if (!clickedActor)
			{
				CancleAttackClickedActor();

				// 주변 몹을 찾아서 공격한다.
				StartCoroutine("ProcessAttackClickedActor");

				return;
			}

			// 클릭한 몬스터가 타겟 몬스터이면 공격하지 않음.
			if (clickedActor == targetActor)
				return;

			PlayAi();

			targetActor = clickedActor;
			clickedActor = null;
		}

		/// <summary>
		/// Stopping by name works because ProcessAttackClickedActor is started with the same string
		/// name.
		/// </summary>
		public void CancleAttackClickedActor()
		{
			StopCoroutine("ProcessAttackClickedActor");
		}

		/// <summary>
		/// Searches in nine passes with radius SightRange times 1 to 9 and takes the first living
		/// non-player in each pass's results. Every result is disposed whether chosen or not. The
		/// search ends early on death, when PK starts, or when the player clicks something
		/// meanwhile.
		/// </summary>
		private IEnumerator ProcessAttackClickedActor()
		{
			for (int i = 1; i < 10; ++i)
			{
				mFindResults.Clear();
				yield return ProcessFindActor(character.factorContainer.SightRange * i, null, mFindResults);

				// 그 사이에 내가 죽을 수도 있기 때문에...
				if (character.status == CharacterStatus.Dead)
					yield break;

				// 그 사이에 PK 상대가 승낙했거나, 클릭했을 경우.
				if (isPKing || clickedActor)
					yield break;

				CharacterActor firstActor = null;
				for (int a = 0; a < mFindResults.Count; ++a)
				{
					CharacterActor actor = mFindResults[a].actor;
					if (firstActor == null && actor.character.isPlayer == false && actor.character.status != CharacterStatus.Dead)
					{
						firstActor = mFindResults[a].actor;
					}

					mFindResults[a].Dispose();
				}

				mFindResults.Clear();

				if (firstActor)
				{
					// The pick goes through clickedActor so the setter's mark and UI updates run
					// before it becomes targetActor and the click is cleared.
					clickedActor = firstActor;

					// 만약 사이에 PK 타겟으로 변했으면 공격하지 않음.
					if (clickedActor == targetActor)
						yield break;

					PlayAi();

					targetActor = clickedActor;
					clickedActor = null;

					yield break;
				}
			}
		}

		/// <summary>
		/// Refuses to start during a teleport, during PK when requirements are checked, or without
		/// a scene, then runs ProcessUsePortal as a coroutine.
		/// </summary>
		public void UsePortal(bool selectScene = false, bool checkRequirements = true, bool immediate = false, params SceneGroup[] sceneGroups)
		{
			if (actor.debug)
				LogMon.Log("PlayerController.UsePortal() : (" + character.characterName + ") selectScene (" + selectScene + ") checkRequirements (" + checkRequirements + ")");

			if (actor.currentActionType == ActionType.Teleport)
				return;

			// PK 중에는 이거이거...
			if (checkRequirements && isPKing)
				return;

			if (!actor.scene)
				return;

			StartCoroutine(ProcessUsePortal(selectScene, checkRequirements, immediate, sceneGroups));
		}

		/// <summary>
		/// Collects the scene templates that belong to the given groups. A single match is used
		/// without a dialog; otherwise the respawn scene is taken, or the player picks in
		/// UIDlgSelectScene. ReturnToTown passes no groups and so lands on character.respawnScene.
		/// Only a scene different from the current one starts TeleportTo; when checked requirements
		/// are not met, the player walks to the town teleporter instead.
		/// </summary>
		public IEnumerator ProcessUsePortal(bool selectScene, bool checkRequirements, bool immediate, params SceneGroup[] sceneGroups)
		{
			// 액션 중...
			if (actor.currentActionType == ActionType.Teleport)
				yield break;

			mSceneGroupSet.Clear();
			for (int i = 0; i < sceneGroups.Length; ++i)
				mSceneGroupSet.Add(sceneGroups[i]);

			List<NorneFen.GDK.Scene> templateList = SceneManager.instance.templatePrefabs;
			mTempSceneList.Clear();
			for (int i = 0; i < templateList.Count; ++i)
			{
				Scene scene = templateList[i] as Scene;
				if (scene && mSceneGroupSet.Contains(scene.sceneGroup))
					mTempSceneList.Add(scene);
			}

			Scene selectedScene = null;
			if (mTempSceneList.Count == 1)
			{
				selectScene = false;
				selectedScene = mTempSceneList[0];
			}

			// Disabling and enabling all UIs share the Teleport key and wrap the dialog wait,
			// including its yield.
			UIManager.instance.DisableAllUIs("Teleport");
			if (selectScene == false)
			{
				if (selectedScene == null)
					selectedScene = SceneManager.instance.GetTemplate(new Guid(character.respawnScene)) as Scene;
			}
			else
			{
				UIDlgSelectScene dialog = DialogManager.instance.OpenDialog<UIDlgSelectScene>("SelectScene");
				dialog.autoPlayableScenes = false;
				dialog.sceneGroups = mSceneGroupSet;

				yield return dialog.ProcessSelectScene(checkRequirements: checkRequirements);

				// The dialog is tested with Unity's bool conversion before its result is read;
				// without a finished selection selectedScene is null and no teleport starts.
				selectedScene = dialog && dialog.selectedDone ? dialog.selectedScene : null;

				// UIDlgSelectScene 에서 close() 호출.
				if (dialog && !dialog.closeCalled)
					dialog.CloseDialog();
			}
			UIManager.instance.EnableAllUIs("Teleport");

			// 다른 씬이 선택되었을 때만 이동한다.
			if (selectedScene && actor.scene && actor.scene.templateId != selectedScene.templateId)
			{
				if (checkRequirements == false || selectedScene.portalRequirements.isSatisfied)
				{
					// Requirements are consumed only when they were checked and satisfied, just
					// before the teleport begins.
					if (checkRequirements)
						selectedScene.portalRequirements.Consume(character);

					// With the default of 5, a non-immediate portal from a dungeon casts for 5
					// seconds and one from a town for 0.
					float castingTime = immediate ? 0f : portalCastingTime;
					if (actor.scene.sceneOptions.isTown)
						castingTime = 0f;

					TeleportTo(selectedScene.templateId, true, true, castingTime);
				}
				else // checkRequirements == true
				{
                    // 이동 조건이 맞지 않으면 마을 포탈로 이동한다.
                    MoveToTown();
                }
			}
		}

		/// <summary>
		/// Stops and disables AI, then walks to the scene's town teleporter; it does nothing during
		/// PK, in a town, or when the scene has no such teleporter.
		/// </summary>
		public void MoveToTown()
		{
			if (isPKing)
				return;

			if (actor.scene.sceneOptions.isTown)
				return;

			if (!actor.scene.teleporterToTown)
				return;

			StopAi(true);
			MoveTo(actor.scene.teleporterToTown.transform.position);
		}

		/// <summary>
		/// Tags portalType and opens the scene dialog for one group with requirements checked.
		/// </summary>
		public void PortalFromTown(SceneGroup sceneGroup)
		{
			portalType = "FromTown";
			UsePortal(true, true, false, sceneGroup);
		}

		[DataFunction]
		public void PortalToScene()
		{
			portalType = "Dungeon";
			UsePortal(true, true, false, actor.scene.sceneGroup);
		}

		/// <summary>
		/// returningToTown is set before the guards, so it stays set even when no portal starts.
		/// </summary>
		[DataFunction]
		public void ReturnToTown()
		{
			returningToTown = true;

			if (!actor.scene)
				return;

			if (actor.currentActionType == ActionType.Teleport)
				return;

			portalType = "Skill";
			UsePortal(false, true, false);
		}

		/// <summary>
		/// Marks D.selfActor untargettable and D.selfCharacter Waiting, then after a 3 second delay
		/// the coroutine moves this controller onward.
		/// </summary>
		[DataFunction]
		public void AutoTeleportToNextScene()
		{
			D.selfActor.unTargettable = true;
			D.selfCharacter.status = CharacterStatus.Waiting;

			StartCoroutine(ProcessAutoTeleportToNextScene());
		}

		/// <summary>
		/// If the status left Waiting during the delay, untargettability is removed and the move is
		/// dropped. Otherwise status returns to Normal and it teleports to the respawn scene when
		/// there is no harder scene, to nextDifficultScene when its requirements hold, or opens the
		/// UIDlgAutoTeleport dialog.
		/// </summary>
		private IEnumerator ProcessAutoTeleportToNextScene()
        {
            yield return new WaitForSeconds(3f);

            if (D.selfCharacter.status != CharacterStatus.Waiting)
            {
                D.selfActor.unTargettable = false;

                LogMon.LogError("PlayerController.ProcessAutoTeleportToNextScene() error : status (" + D.selfCharacter.status + ") !!!");
                yield break;
            }

            portalType = "AutoTeleport";

            D.selfCharacter.status = CharacterStatus.Normal;

            if (!actor.scene || !actor.scene.nextDifficultScene)
            {
                TeleportTo(new Guid(character.respawnScene), false, true, -1f);
            }
            else if (actor.scene.nextDifficultScene.portalRequirements.IsSatisfied(character))
            {
                TeleportTo(actor.scene.nextDifficultScene.templateId, false, true, -1f);
            }
            else
            {
                DialogManager.instance.OpenDialog<UIDlgAutoTeleport>("AutoTeleport");
            }
        }

		/// <summary>
		/// Logs an error for each piece of PK state still set after pooling in, pooling out or
		/// destruction; it only reports and resets nothing.
		/// </summary>
		protected virtual void CheckDestroy()
		{
			if (mPKInfoList.Count > 0 || mPKInfoDict.Count > 0)
				LogMon.LogError("PlayerController.CheckDestroy() error : PKInfo is not empty !!!", this);

			if (isPKAttacker)
				LogMon.LogError("PlayerController.CheckDestroy() error : isPKAttacker is true !!!", this);

			if (pkTarget)
				LogMon.LogError("PlayerController.CheckDestroy() error : pkTarget is not null !!!", this);

			if (isPKTargettable)
				LogMon.LogError("PlayerController.CheckDestroy() error : isPKTargettable is true !!!", this);
		}

		/// <summary>
		/// Every 600 unscaled seconds while the self character is logged in, loaded and set up,
		/// writes a Self.Info snapshot and marks the character dirty. Unscaled time keeps the
		/// interval independent of Time.timeScale.
		/// </summary>
		private void UpdateSystemLog()
		{
			if (isSelfPlayer == false)
				return;

			if (character.loginUser == null || character.loginUser.loginStatus != LoginStatus.LoggedIn)
				return;

			if (character.IsLoadingNetworkData() || character.isSetup == false)
				return;

			mSelfSystemLogTime += Time.unscaledDeltaTime;
			if (mSelfSystemLogTime < SELF_SYSTEM_LOG_DELAY)
				return;

			mSelfSystemLogTime = 0f;

			if (character.useSystemLog)
			{
				character.AddSystemLog(Network.NetworkSystemLogLevel.Information, "Self.Info", string.Empty)
					.AddLogValues(character, "Character");

				character.MakeDirty(0f, false, "SystemLog");
			}
		}

		/// <summary>
		/// Every 10 scaled seconds during play, checks each equipped skill's cooldown timer and
		/// fixes it in place: wrong container, missing timer, a timer from another group, or a
		/// paused timer. Each fix is logged as an error.
		/// </summary>
		private void UpdateDebug()
		{
			if (!isPlayingGame)
				return;

			mDebugTime += Time.deltaTime;
			if (mDebugTime < DEBUG_CHECK_DELAY)
				return;

			mDebugTime = 0f;

			if (character.skillEquipments)
			{
				for (int i = 0; i < character.skillEquipments.slotCount; ++i)
				{
					ItemSkill itemSKill = character.skillEquipments.GetItem(i) as ItemSkill;
					Skill skill = itemSKill ? itemSKill.skill : null;
					if (skill)
					{
						if (skill.coolTimer.container != character)
						{
							skill.coolTimer.container = character;
							LogMon.LogError("PlayerController.UpdateDebug() error : skill (" + skill.templateName + ") coolTimer's timer container is not valid !!!", this);
						}

						if (skill.coolTimer.timer == null)
						{
							skill.coolTimer.timer = character.timers.GetTimer(skill.coolTimer.timerGroup);
							LogMon.LogError("PlayerController.UpdateDebug() error : skill (" + skill.templateName + ") coolTimer is null !!!", this);
						}
						else if (!skill.coolTimer.timer.timerName.Equals(skill.coolTimer.timerGroup, StringComparison.Ordinal))
						{
							skill.coolTimer.timer = character.timers.GetTimer(skill.coolTimer.timerGroup);
							LogMon.LogError("PlayerController.UpdateDebug() error : skill (" + skill.templateName + ") coolTimer timerGroup is not valid (" + skill.coolTimer.timerGroup + ", " + skill.coolTimer.timer.timerName + ") !!!", this);
						}
						else if (skill.coolTimer.timer != null && skill.coolTimer.timer.isPaused)
						{
							skill.coolTimer.timer.ResetPaused();
							LogMon.LogError("PlayerController.UpdateDebug() error : skill (" + skill.templateName + ") coolTimer is Paused !!!", this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to pickups and Unity scene loads; OnReturnToCache and OnDestroy remove both
		/// subscriptions.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			actor.actorType = ActorType.Player;

			character.onPickupItem.Add(OnPickupItem);

			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
		}

		protected override void Start()
		{
			base.Start();

			this.UpdateData();
			SetupMark();
		}

		/// <summary>
		/// Subscribes to sceneLoaded again, since OnReturnToCache removed it.
		/// </summary>
		protected override void InstantiateFromCache()
		{
			base.InstantiateFromCache();

			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;

			CheckDestroy();
		}

		/// <summary>
		/// Resets state tied to the current character before reuse. ClearPKTargets runs first so
		/// every opponent also drops this controller, and mClickedActor is cleared directly so none
		/// of the setter's side effects run.
		/// </summary>
		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			ClearPKTargets();

			ClearMarks();
			CharacterManager.RemovePlayer(this);

			character.onPickupItem.Remove(OnPickupItem);

			isAutoPlaying = false;
			isSimulating = false;
			simulatingScene = null;

			basePkRate = 0f;
			hpPotionRate = PotionRate.Low;

			returningToTown = false;

			targetCandidates.Clear();
			mAggroCharacters.Clear();
			mDropItems.Clear();

			mClickedActor = null;

			pkTarget = null;
			isPKTargettable = false;

			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

			CheckDestroy();
		}

		/// <summary>
		/// The same cleanup as pooling, except pkTarget and targetability are cleared before the PK
		/// pairings.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			CharacterManager.RemovePlayer(this);

			character.onPickupItem.Remove(OnPickupItem);

			pkTarget = null;
			isPKTargettable = false;
			ClearPKTargets();

			ClearMarks();

			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

			CheckDestroy();
		}

		protected virtual void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
		{
			SetupMark();
		}

		/// <summary>
		/// CheckPlayAi is called only while the actor is idle, and the PK rate is not refreshed
		/// while the character is dead.
		/// </summary>
		protected virtual void Update()
		{
			// 죽은 캐릭터는 클릭 해제
			if (clickedActor && clickedActor.character && clickedActor.character.status == CharacterStatus.Dead)
				clickedActor = null;

			if (isPlayingGame && actor.currentActionType == ActionType.Idle)
			{
				CheckPlayAi();
			}

			if (character.status != CharacterStatus.Dead)
				RefreshPkRate();

			UpdatePKTarget();
			UpdateSystemLog();
			UpdateDebug();
		}

		protected virtual void LateUpdate()
		{
			UpdateMarks();
		}

		/// <summary>
		/// Starting real play clears a leftover isAutoPlaying on the self player and a leftover
		/// isSimulating on any player, logging an error for each.
		/// </summary>
		protected override void OnPlayGame()
		{
			base.OnPlayGame();

			if (D.selfController == this && isAutoPlaying)
			{
				LogMon.LogError("PlayerController.OnPlayGame() error : character(" + character.debugInfo + ")'s isAutoPlaying is true !!!");
				isAutoPlaying = false;
			}

			if (isSimulating)
			{
				LogMon.LogError("PlayerController.OnPlayGame() error : character(" + character.debugInfo + ")'s isSimulating is true !!!");
				isSimulating = false;
			}
		}

		/// <summary>
		/// An attack action aimed at another player's character starts PK: the mutual check only
		/// logs, and AddPKTarget with firstAttack true registers both sides.
		/// </summary>
		public override void OnExecuteAction(ActionInstanceBase actionInstance)
		{
			base.OnExecuteAction(actionInstance);

			if (ActionInstanceExtension.IsAttackAction(actionInstance))
			{
				CharacterActor targetCharacterActor = actionInstance.target as CharacterActor;
				PlayerController targetController = targetCharacterActor ? targetCharacterActor.character.playerController : null;
				if (targetController)
				{
					if (targetController.targetActor == actor)
						LogMon.LogWarning("PlayerController.OnExecuteAction() warning : Attacker (" + character.debugInfo + ") is alread Target (" + targetController.character.debugInfo + ") players's Target !!!");

					CheckPKInfo(this, targetController);
					AddPKTarget(targetController, true);
				}
			}
		}

		/// <summary>
		/// Clears returningToTown once a teleport ends in a town or with no scene; a teleport into
		/// a non-town scene keeps it set.
		/// </summary>
		public override void OnEndAction(ActionInstanceBase actionInstance)
		{
			base.OnEndAction(actionInstance);

			Action action = actionInstance.action as Action;

			if (action.actionType == ActionType.Teleport)
			{
				if (returningToTown)
				{
					if (!actor.scene || actor.scene.sceneOptions.isTown)
						returningToTown = false;
				}
			}
		}

		/// <summary>
		/// An Attack action whose source is a CharacterActor triggers CounterAttack with that
		/// source, unless this character is already dead.
		/// </summary>
		public override void OnExecutedAction(ActionInstanceBase actionInstance)
		{
			base.OnExecutedAction(actionInstance);

			if (character.status == CharacterStatus.Dead)
				return;

			Action action = actionInstance.action as Action;
			CharacterActor sourceActor = actionInstance.source as CharacterActor;

			// Counterattack
			if (sourceActor && action.actionType == ActionType.Attack)
			{
				CounterAttack(sourceActor);
			}
		}

		protected override void OnChangeInventoryItem(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
		{
			base.OnChangeInventoryItem(itemBag, index, item);
		}

		protected override void OnChangeInventoryItemCount(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item item, int deltaCount)
		{
			base.OnChangeInventoryItemCount(itemBag, item, deltaCount);

		}

		/// <summary>
		/// For monster drops outside time-only simulation, records hunting stats and history, shows
		/// a pickup message for the self player when not auto playing and the bag is not loading,
		/// then clears the dropper ids. For any item, a hunting bag with no empty slot sets
		/// HuntingBagFull and starts ReturnToTown.
		/// </summary>
		protected virtual void OnPickupItem(Item item, Guid splitFrom, int itemCount)
		{
			Character dropper = CharacterManager.instance.GetTemplate(item.dropperTemplateId) as Character;
			if (!isSimulatingTimeOnly && dropper && dropper.isMonster)
			{
				// 획득한 아이템 기록. (DB에 Save되며 서버로부터 Load된다.)
				character.huntingStats.AddItemCount(item.dropperTemplateId, item.templateId, itemCount);

				if (character.combatHistory)
					character.combatHistory.AddHuntingItem(combatScene, item.templateId, itemCount, isSimulating ? simulatingTime : Clock.UtcNow);

				if (isAutoPlaying == false && isSelfPlayer && character.huntingBag.IsLoadingNetworkData() == false)
				{
					ConsoleManager.instance.AddMessage_PickupItem(character, item, splitFrom, itemCount);
				}

				// 헌팅 한계 초과로 마을로 가기 위해, Dropper 정보를 지운다.
				item.dropperTemplateId = Guid.Empty;
				item.dropperInstanceId = Guid.Empty;
			}

			// Condition : Hunting 가방이 꽉 찰 때 확인.
			if (character.huntingBag && character.huntingBag.emptySlots <= 0)
			{
				character.returnReason = Character.ReturnReason.HuntingBagFull;
				ReturnToTown();
			}
		}

		/// <summary>
		/// For the self player only, pushes targetActor and hasTargetActor to observers and
		/// refreshes the old and new targets' UI.
		/// </summary>
		protected override void OnChangeTargetActor(CharacterActor oldTarget)
		{
			if (actor.debug)
				LogMon.Log("PlayerController.OnChangeTargetActor () : (" + character.characterName + ") " + (oldTarget ? oldTarget.character.characterName : "<NULL>") + " -> " + (targetActor ? targetActor.character.characterName : "<NULL>"));

			base.OnChangeTargetActor(oldTarget);

			if (isSelfPlayer)
			{
				this.UpdateData("targetActor", targetActor);
				this.UpdateData("hasTargetActor", hasTargetActor);

				if (oldTarget)
					oldTarget.RefreshUI();

				if (targetActor)
					targetActor.RefreshUI();
			}
		}

		/// <summary>
		/// Non-self controllers return to automatic AI whenever their character changes.
		/// </summary>
		protected override void OnChangeCharacter(NorneFen.GDK.Character oldCharacter)
		{
			base.OnChangeCharacter(oldCharacter);

			if (isSelfPlayer == false)
				mIsPlayingAuto = true;
		}

		/// <summary>
		/// Ends all PK pairings on a scene change, rearranges the main layout for the self player,
		/// and adds to or removes from CharacterManager's player list depending on whether there is
		/// a scene. Only the self player's non-town scene is saved as huntingSceneId, and
		/// basePkRate is recalculated for any new scene.
		/// </summary>
		protected override void OnChangeScene(ISceneObject sceneObject, NorneFen.GDK.Scene _oldScene)
		{
			base.OnChangeScene(sceneObject, _oldScene);

			// PK 씬 전환 초기화
			ClearPKTargets();

			if (D.selfController == this && D.selfScene && UIMainLayout.instance)
			{
				if (D.selfScene.sceneOptions.isTown)
				{
					UIMainLayout.instance.MoveToTop(animate: false, saveTarget: false);
					DataProxy.instance.HideBarEditor();
				}
				else
				{
					// Outside towns a closed edit bar restores the saved layout; an open one moves
					// to the edit bar only while the layout is at Top.
					if (UIMainLayout.editBarOpened == false)
						UIMainLayout.instance._ReturnToSaved(animate: false);

					else if (UIMainLayout.status == UIMainLayout.Status.Top)
						UIMainLayout.instance._MoveToEditBar(animate: false);
				}

				UIMainLayout.instance.ChangedScene();
			}

			if (actor.scene)
			{
				CharacterManager.AddPlayer(this);

				// 사냥 중인 씬 기록
				if (D.selfController == this && !actor.scene.sceneOptions.isTown)
					character.huntingSceneId = actor.scene.templateId;

				// PK 제한 레벨 계산
				basePkRate = PKManager.instance.GetInitPkRate(actor.scene);
			}
			else
			{
				CharacterManager.RemovePlayer(this);
			}
		}

		/// <summary>
		/// On death a PK defender gets extra PK time, drops are spawned while pairings still exist,
		/// then the pairings end, open PK events commit as losses, the player leaves the player
		/// list, AI stops and ProcessDead begins. Leaving Dead restarts AI through CheckPlayAi.
		/// </summary>
		protected override void OnChangeStatus(Character character, TORRILIO.CharacterStatus oldStatus)
		{
			base.OnChangeStatus(character, oldStatus);

			if (character.status == CharacterStatus.Dead)
			{
				// pk중일 때 공격 당한 사람이면 PK타이머 연장.
				if (isPKing && isPKAttacker == false)
				{
					character.AddPKTime(PKManager.instance.pkTimeOnDead, true);
				}

				DropItems();

				ClearPKTargets();
				if (character.combatHistory)
				{
					character.combatHistory.CommitPKingEvents(CombatResult.PK_Lose);
				}

				CharacterManager.RemovePlayer(this);

				StopAi();

				StartCoroutine(ProcessDead());
			}

			if (oldStatus == CharacterStatus.Dead)
			{
				CheckPlayAi();
			}
		}

		/// <summary>
		/// After deadDuration only the self player, or any player in a scene with respawnScene set,
		/// respawns, waiting first while a UIDlgEventKill instance exists; other players stay dead
		/// here.
		/// </summary>
		private IEnumerator ProcessDead()
		{
			yield return UnityUtil.WaitForSeconds(deadDuration);

			if (isSelfPlayer || (actor.scene && actor.scene.sceneOptions.respawnScene))
			{
				while (UIDlgEventKill.instance)
					yield return null;

				Respawn();
			}
		}

		// Player Kill

		[DataObservable]
		public bool isPKAttacker { get; private set; }

        /// <summary>
        /// isPKing is derived from the pairing count, so AddPKTarget, RemovePKTarget and
        /// ClearPKTargets push it to observers by hand after each change; isPKAttacker above comes
        /// from the first pairing only.
        /// </summary>
        [DataObservable]
		public bool isPKing { get { return mPKInfoDict.Count > 0; } }
		public int pkingCount { get { return mPKInfoDict.Count; } }

		/// <summary>
		/// False for the self player itself; for others, scans the pairings for the self player.
		/// </summary>
		[DataObservable]
		public bool isPKingWithSelfPlayer
		{
			get
			{
				if (D.selfController == this)
					return false;

				for (int i = 0; i < mPKInfoList.Count; ++i)
				{
					if (mPKInfoList[i].target == D.selfController)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// When CheckUpdateData reports a change, hasPKTarget is pushed and the old and new
		/// controllers get isSelfPlayersPkTarget false and true, with their actor UI refreshed.
		/// </summary>
		[DataObservable]
		public PlayerController pkTarget
		{
			get
			{
				return mPKTarget;
			}
			set
			{
				PlayerController oldTarget = mPKTarget;

				if (this.CheckUpdateData("pkTarget", ref mPKTarget, value))
				{
					this.UpdateData("hasPKTarget", hasPKTarget);

					if (oldTarget)
					{
						oldTarget.UpdateData("isSelfPlayersPkTarget", false);
						oldTarget.actor.RefreshUI();
					}

					if (mPKTarget)
					{
						mPKTarget.UpdateData("isSelfPlayersPkTarget", true);
						mPKTarget.actor.RefreshUI();
					}
				}
			}
		}

		[DataObservable]
		public bool hasPKTarget
		{
			get
			{
				return pkTarget;
			}
		}

		[DataObservable]
		public bool isSelfPlayersPkTarget
		{
			get
			{
				return D.selfController && D.selfController.pkTarget == this;
			}
		}

		[DataObservable]
		public bool isPKTargettable
		{
			get
			{
				return mIsPKTargettable;
			}
			set
			{
				this.CheckUpdateData("isPKTargettable", ref mIsPKTargettable, value);
			}
		}

		[DataObservable]
		public float pkRateToSelfPlayer
		{
			get
			{
				return mPkRateToSelfPlayer;
			}
			set
			{
				this.CheckUpdateData("pkRateToSelfPlayer", ref mPkRateToSelfPlayer, value);
			}
		}

		/// <summary>
		/// Pairings are meant to be mutual; an error is logged when exactly one side lists the
		/// other, and nothing is repaired.
		/// </summary>
		public static void CheckPKInfo(PlayerController attacker, PlayerController target)
		{
			bool isAttacking = attacker.mPKInfoDict.ContainsKey(target);
			bool isTargeting = target.mPKInfoDict.ContainsKey(attacker);
			if (isAttacking != isTargeting)
			{
				LogMon.LogError("PlayerController.CheckPKInfo() error : Inconsistency, Attacker (" + attacker.character.debugInfo + "), Target (" + target.character.debugInfo + ") !!!");
			}
		}

		/// <summary>
		/// In full-aggro scenes the target rate is 1 with no throttling and no PKManager rate call;
		/// otherwise it runs at most once per second unless forced. The HP potion scale is then
		/// taken from the item in the first auto item slot.
		/// </summary>
		public void RefreshBasePkRate(bool force = false)
		{
			// Fullagro가 켜져 있으면 Level Difference는 최대치이다.
			if (actor.scene != null && actor.scene.sceneOptions.fullAgro)
			{
				pkTargetRate = 1f;
				hpPotionRate = PKManager.instance.GetPotionRate(character.hpPotionRateValue);
				hpPotionRateScale = 1.0f;

				return;
			}

			if (force == false && Time.time - mBasePkRateRefreshTime < PKRATE_MIN_REFRESH_TIME)
				return;

			mBasePkRateRefreshTime = Time.time;

			pkTargetRate = PKManager.instance.CalcPkTargetRate(this, false);
			hpPotionRate = PKManager.instance.GetPotionRate(character.hpPotionRateValue);
			hpPotionRateScale = 1.0f;

			ItemUsable partialItem = character.autoItemSlot1.currentItem != null ? character.autoItemSlot1.currentItem.item as ItemUsable : null;
			if (partialItem)
				hpPotionRateScale = partialItem.pkRateScale;
		}

		/// <summary>
		/// At most once per PKRATE_MIN_REFRESH_TIME seconds, computes this player's PK rate toward
		/// the self player; on the self player itself only the timestamp moves.
		/// </summary>
		public void RefreshPkRate(bool force = false)
		{
			// 일정 시간 이내에는 한번만 계산한다.
			if (force == false && Time.time - mPkRateRefreshTime < PKRATE_MIN_REFRESH_TIME)
				return;

			mPkRateRefreshTime = Time.time;

			if (D.selfController && D.selfController != this)
				pkRateToSelfPlayer = PKManager.instance.CalcPkRate(this, D.selfController, false);
		}

		// PK 패배 처리
		public void CommitPKEvent_Lose(Character killer, bool isPortal)
		{
			// With a killer, writes a loss into this history and a win into the killer's, both
			// against the killer's combat scene with the current mDropItems, using the Portal
			// variants when isPortal is set. Without one, the drop list is emptied, each current
			// opponent is treated as the killer in turn, and all pairings end. Nothing is recorded
			// where recordPKHistory is off.
			if(combatScene && combatScene.sceneOptions.recordPKHistory == false)
				return;

			if (killer)
			{
				if (character.combatHistory)
				{
					character.combatHistory.CommitPKEvent(killer, killer.controller.combatScene,
						isPortal ? CombatResult.PK_Lose_Portal : CombatResult.PK_Lose, mDropItems,
						isSimulating ? simulatingTime : Clock.UtcNow);
                }

				if (killer.combatHistory)
				{
					killer.combatHistory.CommitPKEvent(character, killer.controller.combatScene,
						isPortal ? CombatResult.PK_Win_Portal : CombatResult.PK_Win, mDropItems,
						isSimulating ? simulatingTime : Clock.UtcNow);
				}
			}
			else
			{
				mDropItems.Clear();

				for (int i = 0; i < mPKInfoList.Count; ++i)
				{
					PKInfo pkInfo = mPKInfoList[i];

					if (!pkInfo.target)
						continue;

					CommitPKEvent_Lose(pkInfo.target.character, isPortal);
				}

				ClearPKTargets();
			}
		}

		/// <summary>
		/// Registers a pairing on both sides. If A attacks B, A.AddPKTarget(B, true) adds B, then
		/// calls B.AddPKTarget(A, false), which adds A and calls back into A, where the ContainsKey
		/// check ends the recursion. The first pairing sets isPKAttacker, an attacker completes its
		/// own PK timer, a missing or monster target is replaced by the opponent, and the self
		/// player closes the scene dialog.
		/// </summary>
		public void AddPKTarget(PlayerController target, bool firstAttack)
		{
			// PKStart fires, and the device may vibrate, only when the self player goes from no
			// pairings to one.
			if (isSelfPlayer && !isPKing)
			{
				EventManager.instance.ThrowEvent("PKStart");

				// 진동
				if (OptionManager.instance.vibration)
					Handheld.Vibrate();
			}

			if (mPKInfoDict.ContainsKey(target) == false)
			{
				// PK 진입 기록
				if (character.useSystemLog)
				{
					character.AddSystemLog(Network.NetworkSystemLogLevel.Information, "PKStart", string.Empty,
						"FirstAttack", firstAttack.ToString(),
						"PKTimer", (character.pkTimer != null && character.pkTimer.isPlaying) ? character.pkTimer.remainTime.ToString() : string.Empty)
						.AddLogValues(target.character, "Target");
				}

				if (firstAttack && character.pkTimer != null)
				{
					// 내 PK타이머가 남아있으면 무조건 종료
					character.pkTimer.Complete();
				}

				if (character.combatHistory)
					character.combatHistory.AddPKEvent(target.character, combatScene, Clock.UtcNow);

				if (mPKInfoList.Count == 0)
				{
					isPKAttacker = firstAttack;
				}

				PKInfo pkInfo = new PKInfo(target, firstAttack);
				mPKInfoDict.Add(target, pkInfo);
				mPKInfoList.Add(pkInfo);

				this.UpdateData("isPKing", isPKing);
				this.UpdateData("isPKingWithSelfPlayer", isPKingWithSelfPlayer);

				target.AddPKTarget(this, !firstAttack);

				if (targetActor == null || (targetActor.character && targetActor.character.isPlayer == false))
					targetActor = target.actor;

				if (isSelfPlayer)
				{
					if (UIDlgSelectScene.instance)
						UIDlgSelectScene.instance.CloseDialog();

					if (target.actor)
						target.actor.RefreshUI();
				}
			}
		}

		/// <summary>
		/// Removes pairings one at a time through RemovePKTarget so each opponent drops this
		/// controller too; the clears that follow reset whatever is left.
		/// </summary>
		public void ClearPKTargets()
		{
			if (isPKing && isSelfPlayer)
			{
				EventManager.instance.ThrowEvent("PKEnd");
			}

			// Index 0 is taken each time because RemovePKTarget removes that entry from
			// mPKInfoList.
			while (mPKInfoList.Count > 0)
			{
				RemovePKTarget(mPKInfoList[0].target);
			}

			mPKInfoDict.Clear();
			mPKInfoList.Clear();
			this.isPKAttacker = false;

			this.UpdateData("isPKing", isPKing);
			this.UpdateData("isPKingWithSelfPlayer", isPKingWithSelfPlayer);
		}

		/// <summary>
		/// Removes this side, then calls target.RemovePKTarget(this), where the TryGetValue guard
		/// ends the mutual recursion. When the last pairing goes, isPKAttacker resets and the self
		/// player gets PKEnd.
		/// </summary>
		public void RemovePKTarget(PlayerController target)
		{
			PKInfo pkInfo;
			if (mPKInfoDict.TryGetValue(target, out pkInfo) == false)
				return;

			// PK 종료 기록
			if (character.useSystemLog)
			{
				character.AddSystemLog(Network.NetworkSystemLogLevel.Information, "PKEnd", string.Empty)
					.AddLogValues(target.character, "Target");
			}

			mPKInfoDict.Remove(target);
			mPKInfoList.Remove(pkInfo);

			target.RemovePKTarget(this);

			if (mPKInfoList.Count == 0)
			{
				isPKAttacker = false;

				if (isSelfPlayer)
				{
					EventManager.instance.ThrowEvent("PKEnd");
				}
			}

			this.UpdateData("isPKing", isPKing);
			this.UpdateData("isPKingWithSelfPlayer", isPKingWithSelfPlayer);
		}

		/// <summary>
		/// A null or destroyed target is rejected by Unity's bool conversion before the lookup.
		/// </summary>
		public bool IsPKingWith(PlayerController target)
		{
			return target && mPKInfoDict.ContainsKey(target);
		}

		/// <summary>
		/// Runs only for the self player and picks the nearest other player within SightRange as
		/// pkTarget; while PKing or dead no one qualifies and pkTarget becomes null.
		/// </summary>
		public void UpdatePKTarget()
		{
			if (D.selfController != this)
				return;

			bool canPK = !isPKing && character.status != CharacterStatus.Dead;

			float sightRange = character.factorContainer.SightRange;
			float distance = float.MaxValue;

			PlayerController playerController = null;
			for (int i = 0; i < CharacterManager.playerList.Count; i++)
			{
				PlayerController controller = CharacterManager.playerList[i];
				if (controller == this)
					continue;

				float dist = Vector3.Distance(character.position, controller.character.position);
				if (!canPK || dist > sightRange)
				{
					controller.isPKTargettable = false;
					continue;
				}

				if (dist < distance)
				{
					controller.isPKTargettable = true;

					distance = dist;
					playerController = controller;
				}
			}

			pkTarget = playerController;
		}

		private static List<string> mTargeters = new List<string>();
		private static List<string> mActions = new List<string>();

		/// <summary>
		/// Acts only when a pkTarget exists and no pairing is active, and the analytics event
		/// records whether the press was allowed. It starts AI and makes the PK target the
		/// targetActor; the pairing itself begins with the first attack action, through
		/// OnExecuteAction.
		/// </summary>
		[DataFunction]
		public void AttackPKTarget()
		{
			if (character.status == CharacterStatus.Dead)
				return;

			// PK 선공 버튼 클릭 => PVP선공 체크
			bool pkAllowed = false;
			if (pkTarget)
			{
				if (!isPKing)
				{
					pkAllowed = true;
				}
			}

			if (isSelfPlayer && AnalyticsManager.instance)
				AnalyticsManager.instance.LogEvent("Button", "Bottom PK", actor.scene ? actor.scene._templateName : string.Empty, pkAllowed ? 1 : 0);

			if (pkAllowed == false)
				return;

			PlayAi();

			clickedActor = null;
			targetActor = pkTarget.actor;
		}
	}
}
