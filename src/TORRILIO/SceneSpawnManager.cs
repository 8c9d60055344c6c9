/*
 * Spawns and tracks the characters of one scene: regular monsters, timed monsters, a scene boss,
 * and other-player characters that come either from local random spawning or from server
 * auto-spawn responses. Each spawned character passes through OnSpawnedCharacter, which records it
 * in mSpawnedCharacters and subscribes to its removal and status events. A death or removal then
 * flows back through RemoveSpawnedCharacter, which queues a monster respawn or refills the player
 * respawn queue. Update polls both respawn queues against Time.time, starts the deferred
 * completion of queued players, and ticks the timed spawn entries by minute of day.
 * spawningOtherPlayerCount counts requests still in flight, so the player cap includes them
 * alongside spawned and queued players.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;
using NorneFen.FX;
using Debug = NorneFen.LogMon;


namespace TORRILIO
{
	public class SceneSpawnManager : CharacterSpawner
	{
		#region Inspector Properties

		/// <summary>
		/// Delay in seconds before a removed regular monster's template is spawned again;
		/// RemoveSpawnedCharacter adds it to Time.time.
		/// </summary>
		public float respawnTime = 5.0f;
		/// <summary>
		/// Used as the spawn count when SpawnMonsters receives zero or less; PKTest mode halves it,
		/// so 30 becomes 15.
		/// </summary>
		public int maxMonsters = 30;
		public List<FXSet> monsterFxPrefabList = new List<FXSet>();
		public List<FXSet> sceneBossMonsterFxPrefabList = new List<FXSet>();
		
		#endregion

		// - Monster Respawn -
		public struct RespawnInfo
		{
			public System.Guid templateId;
			/// <summary>
			/// Absolute deadline compared with Time.time, not a delay.
			/// </summary>
			public float	respawnTime;
		}
		/// <summary>
		/// Pending monster respawns. Update removes an entry only when SpawnMonster returns a
		/// monster, so a failed creation is retried on every frame.
		/// </summary>
		public List<RespawnInfo> monsterRespawnInfo = new List<RespawnInfo>();

		// - Timed Monster Respawn -
		public Vector2 playerRespawnTime = new Vector2(300.0f, 600.0f);
		public List<TimedSpawnData> timedSpawnList = new List<TimedSpawnData>();
		/// <summary>
		/// Monsters created for a TimedSpawnData entry. Their removal is reported back to that
		/// entry instead of queuing a normal respawn.
		/// </summary>
		private Dictionary<MonsterController, TimedSpawnData> mTimedMonsters = new Dictionary<MonsterController, TimedSpawnData>();

		// - Player Respawn -
		public Vector2 otherPlayerCounts = new Vector2(2, 3);
		public Vector2 otherPlayerLevels = new Vector2(1, 10);
		/// <summary>
		/// Every character passed through OnSpawnedCharacter, monsters and players alike, until
		/// RemoveSpawnedCharacter takes it out.
		/// </summary>
		private List<Character> mSpawnedCharacters = new List<Character>();
		public List<PlayerController> otherPlayers = new List<PlayerController>();

		/// <summary>
		/// Added to each monster's point container with AddMultiplied on spawn, and removed when
		/// that monster dies.
		/// </summary>
		public PointContainer2 monsterPointScaler = new PointContainer2();
		/// <summary>
		/// Static switch. When it is true, ProcessSpawnOtherPlayers creates players locally instead
		/// of sending AutoRequest.
		/// </summary>
		static public bool useLocalOtherPlayer = false;

		/// <summary>
		/// Reusable buffers: SpawnMonsters reads spawned characters back from mTempCharacters, and
		/// ClearOtherPlayers uses mTempOtherPlayers.
		/// </summary>
		private List<Character> mTempCharacters = new List<Character>();
		private List<PlayerController> mTempOtherPlayers = new List<PlayerController>();
		

		/// <summary>
		/// A player waiting for completion. elapsedTime is the span in seconds to simulate before
		/// play starts; local spawns use 2 * 60 = 120.
		/// </summary>
		public struct AutoCharacterInfo
		{
			public Character character;
			public float elapsedTime;
			public bool dummyOnly;

			public AutoCharacterInfo(Character character, float elapsedTime, bool dummyOnly)
			{
				this.character = character;
				this.elapsedTime = elapsedTime;
				this.dummyOnly = dummyOnly;
			}
		}
		/// <summary>
		/// Filled by local spawns and server responses, then drained on each Update, where every
		/// entry starts one ProcessCompleteSpawnOtherPlayer coroutine.
		/// </summary>
		private List<AutoCharacterInfo> mResponseAutoCharacter = new List<AutoCharacterInfo>();

		/// <summary>
		/// Not serialized, so it must be assigned at runtime; Update and the spawn methods
		/// dereference it.
		/// </summary>
		[NonSerialized]
		public Scene scene;
		public GameLogic gameLogic;

		#region Getter Properties

		static private SceneSpawnManager mInstance = null;
		static public SceneSpawnManager instance
		{
			get { return mInstance; }
		}

		public MonsterController sceneBoss { get; private set; }
		
		public int minOtherPlayerCount
		{
			get
			{
				// PKTest multiplies both bounds by ten, so the default (2, 3) becomes 20 and 30.
				if(SceneManager.instance && SceneManager.instance.sceneMode == SceneMode.PKTest)
				    return (int)otherPlayerCounts.x * 10;
				return (int)otherPlayerCounts.x;
			}
		}
		public int maxOtherPlayerCount
		{
			get
			{
				if(SceneManager.instance && SceneManager.instance.sceneMode == SceneMode.PKTest)
				    return (int)otherPlayerCounts.y * 10;
				return (int)otherPlayerCounts.y;
			}
		}

		public int	spawningOtherPlayerCount { get; private set; }
		/// <summary>
		/// Seconds until the earliest queued player respawn. The value is negative when that entry
		/// is overdue and 0 when the queue is empty.
		/// </summary>
		public float leftNextPlayerSpawn
		{
			get
			{
				if(playerRespawnInfo.Count == 0)
					return 0.0f;

				float		nextSpawnTime = float.MaxValue;
				for(int i=0; i<playerRespawnInfo.Count; i++)
				{
					float	leftTime = playerRespawnInfo[i].respawnTime - Time.time;
					if(leftTime < nextSpawnTime)
                        nextSpawnTime = leftTime;
				}

				return nextSpawnTime;
			}
		}

		public List<Character>	spawnedCharacters
		{
			get { return mSpawnedCharacters; }
		}

		#endregion

		/// <summary>
		/// Static, so listeners see spawns from every manager; the scene argument tells them which
		/// one.
		/// </summary>
		public static NorneFen.EventDelegates2<Scene, MonsterController> onMonsterSpawned = new NorneFen.EventDelegates2<Scene, MonsterController>();
		public static NorneFen.EventDelegates2<Scene, PlayerController> onPlayerSpawned = new NorneFen.EventDelegates2<Scene, PlayerController>();
		public static NorneFen.EventDelegates2<Scene, PlayerController> onPlayerRemoved = new NorneFen.EventDelegates2<Scene, PlayerController>();

		#region Use in Editor

		#region Boss Spawn

		[EditorButton("SpawnSceneBoss")]
		public bool spawnSceneBoss;

		[TemplateAttribute(typeof(global::TORRILIO.Character))]
		public Character sceneBossPrefab;

		[EditorButton("KillSceneBoss")]
		public bool killSceneBoss;

		public void SpawnSceneBoss()
		{
			SpawnSceneBossMonster();
		}

		public void KillSceneBoss()
		{
			if(!sceneBoss)
				return;

			// The large aggro is added before HP drops, so that if the boss turns Dead, the
			// most-aggro lookup in OnChangeCharacterStatus picks the self character as the killer.
			sceneBoss.character.AddAggroPoint(D.selfActor, 100000.0f);
			sceneBoss.character.pointContainer.HP = 0.0f;
		}
		#endregion

		#region Monster Spawn

		[EditorButton("TestSpawnMonsters")]
		public bool testSpawnMonsters;

		public void TestSpawnMonsters()
		{
			// A count of 0 makes SpawnMonsters fall back to maxMonsters.
			SpawnMonsters(0, null);
		}

		#endregion

		#region NPC Spawn

		public ItemDrop otherPlayerItems;

		[EditorButton("SpawnAutoPlayers")]
		public bool spawnAutoPlayers;

		[EditorButton("PlayersAttackSceneBoss")]
		public bool playersAttackSceneBoss;

		/// <summary>
		/// Retargets only the first other player not already aiming at the boss, then stops, so
		/// each call adds one more attacker.
		/// </summary>
		public void PlayersAttackSceneBoss()
		{
			if(!sceneBoss)
				return;

			for(int i=0; i<otherPlayers.Count; i++)
			{
				if(otherPlayers[i].aiInstance.controller.targetActor == sceneBoss.actor)
					continue;

				otherPlayers[i].aiInstance.controller.targetActor = sceneBoss.actor;
				otherPlayers[i].aiInstance.controller.targetLocked = true;

				break;
			}
		}

		#endregion
		
		#endregion

		#region Lifecycle

		protected virtual void OnDestroy()
		{
			ClearOtherPlayers();

			if(ManagerBase<NetworkManager>.instance)
				ManagerBase<NetworkManager>.instance.RemoveRequestDelegate(OnResponseSpawnAuto);
		}

		/// <summary>
		/// The players are copied into a buffer first, because RemoveSpawnedCharacter removes
		/// entries from otherPlayers, which would shift indices during the loop.
		/// </summary>
		public void ClearOtherPlayers()
		{
			mTempOtherPlayers.Clear();
			for(int i=0; i<otherPlayers.Count; i++)
			{
				PlayerController	player = otherPlayers[i];
				if(!player || !player.character)
					continue;
				mTempOtherPlayers.Add(player);
			}

			for(int i=0; i<mTempOtherPlayers.Count; i++)
				RemoveSpawnedCharacter(mTempOtherPlayers[i].character);

			mTempOtherPlayers.Clear();
		}

		protected virtual void Update()
		{
			if(!scene || !scene.isLoaded)
				return;

			// - Monster -
			for(int i=0; i<monsterRespawnInfo.Count; i++)
			{
				if(monsterRespawnInfo[i].respawnTime > Time.time)
					continue;

				// - Spawn
				MonsterController	monster = SpawnMonster(monsterRespawnInfo[i].templateId, null);
				if(monster)
					monsterRespawnInfo.RemoveAt(i--);
			}

			for(int i=0; i<mResponseAutoCharacter.Count; i++)
			{
				// The list is cleared right after this loop; each coroutine yields a frame before
				// it reads the character.
				StartCoroutine(ProcessCompleteSpawnOtherPlayer(mResponseAutoCharacter[i]));
			}
			mResponseAutoCharacter.Clear();

			for(int i=0; i<playerRespawnInfo.Count; i++)
			{
				if(playerRespawnInfo[i].respawnTime > Time.time)
					continue;

				// - Spawn
				SpawnOtherPlayers(1, true);
				// Each due entry spawns one dummy-only player and is dropped at once;
				// SetupOtherPlayerRespawnInfo adds new entries later while below the cap.
				playerRespawnInfo.RemoveAt(i--);
			}

			// - Timed -
			DateTime		now = Clock.Now;
			// Minutes since midnight of Clock.Now; for example, 13:45:30 gives 13 * 60 + 45 = 825.
			int				timeOfDay = Mathf.FloorToInt((float)(now - now.Date).TotalMinutes);
			for(int i=0; i<timedSpawnList.Count; i++)
			{
				// A true result from an entry marks the scene's spawn data dirty.
				if(timedSpawnList[i].Update(timeOfDay, this))
					scene.spawnData.MakeDirty();
			}
		}

		#endregion

		/// <summary>
		/// Finishes characters already listed in mSpawnedCharacters: any without a scene get a path
		/// mover, are loaded and placed randomly, and all are started when SceneLogic is in Play.
		/// </summary>
		public void LoadPreSpawnedCharacter()
		{
			bool	playingGame = SceneLogic.instance && SceneLogic.instance.status == SceneLogicStatus.Play;
			for(int i=0; i<mSpawnedCharacters.Count; i++)
			{
				Character character = mSpawnedCharacters[i];

				if(!character.pathMover)
					CharacterManager.instance.AttachOtherPathMover(character);

				if(!character.actor.scene)
				{
					character.actor.Load();
					character.actor.scene = scene;
                    character.position = scene.sceneRes.GetRandomPosition();
					character.pathMover.startPosition = character.position;
				}

				if(playingGame && !character.controller.isPlayingGame)
					character.controller.PlayGame();
			}
		}

		/// <summary>
		/// isBoss is set before OnSpawnedCharacter, so later death handling sees the flag.
		/// </summary>
		public MonsterController SpawnMonster(MonsterController monsterPrefab, bool isBoss = false)
		{
			Character	character = CharacterManager.instance.CreateInstance(monsterPrefab.character.templateId, Guid.NewGuid()) as Character;
			MonsterController	monster = character.monsterController;
			monster.isBoss = isBoss;
			OnSpawnedCharacter(monster);

			onMonsterSpawned.Invoke(scene, monster);

			return monster;
		}

		/// <summary>
		/// Passing a list collects the spawned monsters into it; the list is cleared first.
		/// </summary>
		public void SpawnMonsters(int count, List<MonsterController> monsters = null)
		{
			if(AppManager.debugMode)
				Debug.Log("SceneSpawnManager.SpawnMonsters() : scene (" + scene.templateName + ") / count (" + count + ")");

			if(monsters != null)
				monsters.Clear();

			if(count <= 0)
			{
				count = maxMonsters;
				if(SceneManager.instance && SceneManager.instance.sceneMode == SceneMode.PKTest)
					count /= 2;
			}

		    // Characters that lack a MonsterController are logged and skipped, so they get no
		    // registration or event.
		    SpawnCharacters<Character>(count, mTempCharacters, true);

			for(int i=0; i<mTempCharacters.Count; i++)
			{
				MonsterController	monster = mTempCharacters[i].controller as MonsterController;
				if(!monster)
				{
					Debug.LogError("SceneSpawnManager.SpawnMonsters() error : spawned character (" + mTempCharacters[i].templateName + ") does not have MonsterController !!!");
					continue;
				}

				OnSpawnedCharacter(monster);

				onMonsterSpawned.Invoke(scene, monster);

				if(monsters != null)
					monsters.Add(monster);
			}
		}

		/// <summary>
		/// Returns null when creation or the MonsterController cast fails; Update relies on this to
		/// keep a respawn entry queued.
		/// </summary>
		public MonsterController SpawnMonster(Guid templateId, TimedSpawnData timedData)
		{
			Character	character = CharacterManager.instance.CreateInstance(templateId, Guid.NewGuid()) as Character;
			if(!character)
				return null;

			if(AppManager.debugMode)
                Debug.Log("SceneSpawnManager.SpawnMonster() : scene (" + scene.templateName + ") / templateId (" + character.templateName + ")", character);

			MonsterController	monster = character.controller as MonsterController;
			if(!monster)
			{
				Debug.LogError("SceneSpawnManager.SpawnMonsters() error : spawned character (" + character.templateName + ") does not have MonsterController !!!");
				return null;
			}

			OnSpawnedCharacter(monster);

			onMonsterSpawned.Invoke(scene, monster);

			if(timedData != null)
				mTimedMonsters.Add(monster, timedData);

			return monster;
		}

		/// <summary>
		/// Removes every non-null listed character from CharacterManager, players included.
		/// mainBoss stays null, so no character is exempt.
		/// </summary>
		public void ClearSpawnedMonsters()
		{
            Character mainBoss = null;
			for(int i=0; i<mSpawnedCharacters.Count; i++)
			{
				Character	character = mSpawnedCharacters[i];
				if(!character || character == mainBoss)
					continue;

				CharacterManager.instance.RemoveInstance(character);
				i--;
			}

			mSpawnedCharacters.Clear();
		}

		/// <summary>
		/// Characters inside the bounds are moved to random scene positions outside it, trying up
		/// to 100 samples each, with a warp through the path mover when one exists.
		/// </summary>
		public void WarpCharactersOutOfBounds(Bounds bounds)
		{
			for(int i=0; i<spawnedCharacters.Count; i++)
			{
				Character character = spawnedCharacters[i];
				if(!bounds.Contains(character.position))
					continue;

				for(int trial=0; trial<100; trial++)
				{
					Vector3		newPosition = scene.sceneRes.GetRandomPosition();
					if(!bounds.Contains(newPosition))
					{
						if(character.pathMover)
							character.pathMover.Warp(newPosition);
						else
							character.position = newPosition;
					}
				}
			}
		}

		/// <summary>
		/// Returns the first spawned character with the template, or null if there is none.
		/// </summary>
		public Character GetSpawnedCharacter(System.Guid templateId)
		{
			for(int i=0; i<spawnedCharacters.Count; i++)
			{
				Character	character = spawnedCharacters[i];
				if(character.templateId == templateId)
					return character;
			}

			return null;
		}

		#region OtherPlayers

		/// <summary>
		/// Pending other-player spawns, kept sorted by respawnTime through CompareRespawnInfo.
		/// </summary>
		public List<RespawnInfo> playerRespawnInfo = new List<RespawnInfo>();
		/// <summary>
		/// Instances received per response packet id before commit, so a rejected spawn can delete
		/// them again.
		/// </summary>
		private Dictionary<int, List<ITemplateInstanceBase>> mSpawningAutoInstances = new Dictionary<int, List<ITemplateInstanceBase>>();

		/// <summary>
		/// Tops the queue up until spawned, in-flight and queued players reach the cap. For
		/// example, with a max of 3, 1 spawned and 1 queued, it adds one entry due 300 to 600
		/// seconds from now.
		/// </summary>
		private void SetupOtherPlayerRespawnInfo()
		{
			if(!GameLogic.instance)
				return;

			while(otherPlayers.Count + spawningOtherPlayerCount + playerRespawnInfo.Count < maxOtherPlayerCount)
			{
				RespawnInfo		info;
				info.templateId = new Guid(GameLogic.instance.defaultCharacter);
				info.respawnTime = Time.time + UnityEngine.Random.Range(playerRespawnTime.x, playerRespawnTime.y);
				playerRespawnInfo.Add(info);
			}
			playerRespawnInfo.Sort(CompareRespawnInfo);
		}

		public void SpawnOtherPlayers(int count, bool dummyOnly = false)
		{
			if(AppManager.debugMode)
				Debug.Log("SceneSpawnManager.SpawnOtherPlayers() : scene (" + scene.templateName + ") / count (" + count + ")");

			bool userCountSpecified = count <= 0;
			if(userCountSpecified)
				count = UnityEngine.Random.Range(minOtherPlayerCount, maxOtherPlayerCount + 1);
			StartCoroutine(ProcessSpawnOtherPlayers(count, dummyOnly));
		}

		/// <summary>
		/// Uses an exact ordinal match and skips destroyed controllers.
		/// </summary>
		public bool IsSpawnedPlayerName(string characterName)
		{
			foreach(var spawnedPlayer in otherPlayers)
			{
				if(spawnedPlayer && spawnedPlayer.character.characterName.Equals(characterName, StringComparison.Ordinal))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Without a self character it returns before touching the counter. The count is reserved
		/// before the one-frame wait, so cap checks during the wait include it.
		/// </summary>
		private IEnumerator ProcessSpawnOtherPlayers(int count, bool dummyOnly)
		{
			if(!D.selfCharacter)
				yield break;

			spawningOtherPlayerCount += count;
			yield return null;

			for(int i=0; i<count; i++)
			{
				if(useLocalOtherPlayer || scene.sceneOptions.spawnLocalUsers)
				{
					// The local branch releases its reservation right away; the server branch
					// leaves the release to OnResponseSpawnAuto.
					spawningOtherPlayerCount--;

					PlayerController spawnedPlayer = null;
					if(GameLogic.instance)
						spawnedPlayer = GameLogic.instance.SpawnRandomPlayer(null);
					else if(gameLogic)
						spawnedPlayer = gameLogic.SpawnRandomPlayer(null);

					if(!spawnedPlayer)
						continue;

					EquipOtherPlayer(spawnedPlayer.character);

					otherPlayers.Add(spawnedPlayer);

					mResponseAutoCharacter.Add(new AutoCharacterInfo(spawnedPlayer.character, 2 * 60, dummyOnly));
					OnSpawnedCharacter(spawnedPlayer);

					onPlayerSpawned.Invoke(scene, spawnedPlayer);
				}
				else
				{
					// Send AutoRequest
					AutoRequest.Send(D.selfCharacter.userId, scene.templateId, scene.spawnManager, dummyOnly, OnResponseSpawnAuto);
				}
			}

			// Refills the respawn queue after the requests go out, counting players still in
			// flight.
			SetupOtherPlayerRespawnInfo();

			if(otherPlayers.Count > maxOtherPlayerCount)
				Debug.LogError("SceneSpawnManager.ProcessSpawnOtherPlayers() error : spawned player(" + otherPlayers.Count + "), Spawning(" + spawningOtherPlayerCount + "), respawn info(" + playerRespawnInfo.Count + ") is bigger than max count (" + maxOtherPlayerCount + ") !!!");
		}

		/// <summary>
		/// Only OK responses that carry a template instance are recorded, grouped by packet id,
		/// since one request can yield several responses.
		/// </summary>
		private void AddSpawningInfo(ResponsePacket response)
		{
			if(response.errorCode != NetworkErrorCode.OK)
				return;

			int					packetId = response.packetId;
			TInstanceResponse	instanceResponse = response.packetData as TInstanceResponse;
			if(instanceResponse == null || instanceResponse.templateInstance == null)
				return;

			List<ITemplateInstanceBase>	instances;
			if(!mSpawningAutoInstances.TryGetValue(packetId, out instances))
			{
				instances = new List<ITemplateInstanceBase>();
				mSpawningAutoInstances.Add(packetId, instances);
			}
			instances.Add(instanceResponse.templateInstance);
		}

		/// <summary>
		/// Removes recorded instances not owned by the self user and empties the list, but keeps
		/// the packet key.
		/// </summary>
		private void RollbackAutoSpawningInfo(int packetId)
		{
			List<ITemplateInstanceBase>	instances;
			if(!mSpawningAutoInstances.TryGetValue(packetId, out instances))
				return;

			for(int i=0; i<instances.Count; i++)
			{
				ITemplateInstanceBase	templateInstance = instances[i];
				if(templateInstance != null && templateInstance.userId != D.selfCharacter.userId)
					templateInstance.instanceManager.RemoveInstance(templateInstance, true);
			}
			instances.Clear();
		}

		/// <summary>
		/// Dropping the packet's record keeps its instances alive. SpawnedCount adds one because
		/// the player is not yet in otherPlayers.
		/// </summary>
		private void CommitAutoSpawningInfo(AutoResponse autoResponse)
		{
			mSpawningAutoInstances.Remove(autoResponse.PacketId);

			D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "AutoPlayer.Spawn", string.Empty, new string[]
			{
				"Character.Auto.Name", autoResponse.InstanceName,
				"Character.Auto.InstanceId", autoResponse.CharacterId.ToString(),
				"Character.Auto.UserId", autoResponse.UserId.ToString(),
				"Character.Auto.IsDummy", autoResponse.IsDummy.ToString(),
				"SpawnedCount", (otherPlayers.Count + 1).ToString(),
				"SpawningCount", spawningOtherPlayerCount.ToString(),
				"RespawnCount", playerRespawnInfo.Count.ToString()
			}).AddLogValues(scene, "Scene");
		}

		/// <summary>
		/// Targets are cleared on every player, including the self controller, before a second pass
		/// resets PK rates to -10 and clears actions.
		/// </summary>
		public void ResetPKInfos()
		{
			foreach(PlayerController player in otherPlayers)
			{
				player.ClearPKTargets();
				player.targetActor = null;
				player.pkTarget = null;
			}

			D.selfController.ClearPKTargets();
			D.selfController.targetActor = null;
			D.selfController.pkTarget = null;

			foreach(PlayerController player in otherPlayers)
			{
				player.basePkRate = -10.0f;
				player.RefreshPkRate(true);
				player.actor.ClearActions(true, true);
			}
		}

		/// <summary>
		/// Makes every queued player respawn due now, so the next Update spawns them all.
		/// </summary>
		public void ResetPlayerRespawnInfo()
		{
			for(int i=0; i<playerRespawnInfo.Count; i++)
			{
				RespawnInfo	info = playerRespawnInfo[i];
				info.respawnTime = Time.time;
				playerRespawnInfo[i] = info;
			}
		}

		private void OnResponseSpawnAuto(RequestPacket request, ResponsePacket response)
		{
			// Runs first on every response, so intermediate packets also record their instances.
			AddSpawningInfo(response);

			AutoRequest		autoRequest = request.packetData as AutoRequest;
			// Defaults to dummy-only when the request data is not an AutoRequest.
			bool			dummyOnly = autoRequest != null ? autoRequest.DummyOnly : true;

			AutoResponse	autoResponse = response.packetData as AutoResponse;
			if(autoResponse == null)
			{
				// Packets other than AutoResponse are intermediate; only their absence on the last
				// packet is logged.
				if(response.isLastPacket)
					Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : Response is not AutoResponse and isLastPacket(true) !!!");
				return;
			}

			if(!response.isLastPacket)
				Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : Response is AutoResponse and isLastPacket(false) !!!");

			// When the limit is already reached, the server-side instances for this packet are
			// rolled back. spawningOtherPlayerCount is released on this path as well.
			if(otherPlayers.Count >= maxOtherPlayerCount)
			{
				// Both paths release the in-flight reservation exactly once for this response.
				spawningOtherPlayerCount--;
				RollbackAutoSpawningInfo(response.packetId);
				Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : spawned player(" + otherPlayers.Count + "), Spawning(" + spawningOtherPlayerCount + "), respawn info(" + playerRespawnInfo.Count + ") is bigger than max count (" + maxOtherPlayerCount + ") !!!");
				return;
			}

			spawningOtherPlayerCount--;

			// On failure the instances are rolled back and one replacement is requested; the
			// replacement reserves its own slot again.
			if(response.errorCode != NetworkErrorCode.OK)
			{
				RollbackAutoSpawningInfo(response.packetId);
				SpawnOtherPlayers(1, dummyOnly);
				return;
			}

			// An empty user id means no player was found. The spawn is committed with nothing
			// added and not retried.
			if(autoResponse.UserId == Guid.Empty)
			{
				if(AppManager.debugMode)
					Debug.Log("<color=#00ff00>AutoManager.ProcessCompleteSpawnOtherPlayer() : No Other Player, character (" + D.selfCharacter.debugInfo + "), scene (" + scene.templateName + ")");
				CommitAutoSpawningInfo(autoResponse);
				return;
			}

			LoginUser	user = LoginManager.instance.GetUser(autoResponse.UserId, true);
			user.forceSaveNetworkData = !autoResponse.IsDummy;

			Player		player = PlayerManager.instance.AddPlayer<Player>(autoResponse.UserId);
			if(!player)
			{
				RollbackAutoSpawningInfo(response.packetId);
				Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : AddPlayer() failed (" + autoResponse.UserId + ") !!!");
				SpawnOtherPlayers(1, dummyOnly);
				return;
			}
			player.playerName = autoResponse.InstanceName;

			Character	character = CharacterManager.instance.GetInstance(autoResponse.CharacterId) as Character;
			if(!character)
			{
				RollbackAutoSpawningInfo(response.packetId);
				Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : no Character (" + autoResponse.CharacterId + ") !!!");
				SpawnOtherPlayers(1, dummyOnly);
				return;
			}

			// Two other players may not share a character name; the duplicate is rolled back and
			// replaced.
			if(IsSpawnedPlayerName(character.characterName))
			{
				RollbackAutoSpawningInfo(response.packetId);
				Debug.LogError("SceneSpawnManager.OnResponseSpawnAuto() error : Same Name Character (" + character.characterName + ") exists !!!");
				SpawnOtherPlayers(1, dummyOnly);
				return;
			}

			// Committed before setup, so rollback can no longer remove these instances.
			CommitAutoSpawningInfo(autoResponse);

			if(autoResponse.IsDummy)
				character.pointContainer.SetFull();

			player.AddCharacter(character, true, false);
			player.SelectCharacter(character.instanceId);
			character.playerController.player = player;

			otherPlayers.Add(character.playerController);
			// An ElapsedTime of 0 places the player at the scene's default teleport target instead
			// of a random spot.
			OnSpawnedCharacter(character.playerController, autoResponse.ElapsedTime == 0.0f);

			mResponseAutoCharacter.Add(new AutoCharacterInfo(character, autoResponse.ElapsedTime, dummyOnly));
		}

		/// <summary>
		/// In respawn scenes it exits at once, so neither PlayGame nor onPlayerSpawned runs.
		/// Otherwise it waits a frame, simulates elapsedTime seconds ending now through
		/// AutoManager, refills points and starts play.
		/// </summary>
		private IEnumerator ProcessCompleteSpawnOtherPlayer(AutoCharacterInfo autoCharacterInfo)
		{
			if(scene.sceneOptions.respawnScene)
				yield break;

			yield return null;

			long	elapsedMSeconds = 0;
			float	leftTime = 0.0f;
			if(autoCharacterInfo.elapsedTime > 0.0f)
				leftTime = ManagerBase<AutoManager>.instance.Simulate(autoCharacterInfo.character, scene, Clock.UtcNow.AddSeconds(-autoCharacterInfo.elapsedTime), autoCharacterInfo.elapsedTime, (int)Clock.UtcNow.Ticks, ref elapsedMSeconds, false);

			autoCharacterInfo.character.pointContainer.SetFull();
			autoCharacterInfo.character.playerController.PlayGame();

			onPlayerSpawned.Invoke(scene, autoCharacterInfo.character.playerController);

			if(AppManager.debugMode)
				Debug.Log("<color=#00ff00>AutoManager.ProcessCompleteSpawnOtherPlayer() : Character (" + autoCharacterInfo.character.instanceId + "), Scene (" + scene.templateName + "), Duration (" + autoCharacterInfo.elapsedTime + "), LeftTime (" + leftTime + "), Elapsed (" + elapsedMSeconds + ")</color>\n" + autoCharacterInfo.character.characterName + " (" + autoCharacterInfo.character.status + "), HuntingBag (" + autoCharacterInfo.character.huntingBag.occupiedSlots + "), HPPotion (" + autoCharacterInfo.character.hpPotionRateValue + ")");

			// Opens the PvP help popup on tab 2 for the self character when the event returns one.
			PopupEventHelp	help = EventManager.instance.ThrowPopupEvent<PopupEventHelp>("Help.PvP", D.selfCharacter);
			if(help)
				help.tabIndex = 2;
		}

		// - Temp for other players preview -
		private List<ItemDropData>	mOtherPlayerItems = new List<ItemDropData>();
		/// <summary>
		/// Rolls otherPlayerItems into mOtherPlayerItems. Skill items go to skill slots, equipment
		/// to its slot with any displaced item forced into the inventory, and the rest to the
		/// inventory.
		/// </summary>
		private void EquipOtherPlayer(Character character)
		{
			if(!otherPlayerItems)
				return;

			ObjectSpawnerHelper.DiceEach<ItemDropData>(otherPlayerItems, mOtherPlayerItems);
			for(int i=0; i<mOtherPlayerItems.Count; i++)
			{
				if(!mOtherPlayerItems[i].item)
					continue;

				Item	item = ItemManager.instance.CreateInstance(mOtherPlayerItems[i].item.templateId, Guid.NewGuid()) as Item;
				// The count is rolled as a float and rounded; for example, a range (1, 5) rolling
				// 3.4 gives 3.
				item.itemCount = Mathf.RoundToInt(UnityEngine.Random.Range(mOtherPlayerItems[i].itemCount.x, mOtherPlayerItems[i].itemCount.y));
				item.enchantLevel = mOtherPlayerItems[i].enchantLevel;
				item.SetupItem(true);

				ItemEquipment	equipment = item as ItemEquipment;
				ItemSkill	itemSkill = item as global::TORRILIO.ItemSkill;
				if(itemSkill)
				{
					character.skillEquipments.EquipItemSequence(itemSkill);
				}
				else if(equipment)
				{
					NorneFen.GDK.Item unequipped;
                    character.itemEquipments.EquipItem(equipment.equipSlot, equipment, out unequipped);
					if(unequipped)
						character.itemInventory.AddItemForce(unequipped, false, null, string.Empty, false);
				}
				else
				{
					character.itemInventory.AddItem(item);
				}
			}
		}

		#endregion

		#region Timed Monsters

		public bool IsTimedMonster(MonsterController monster)
		{
			return mTimedMonsters.ContainsKey(monster);
		}

		/// <summary>
		/// Returns the first monster of the first boss entry that has any, or null.
		/// </summary>
		public MonsterController GetSpawnedTimedBossMonster()
		{
			for(int i=0; i<timedSpawnList.Count; i++)
			{
				if(!timedSpawnList[i].isBoss)
					continue;

				if(timedSpawnList[i].monsters.Count > 0)
					return timedSpawnList[i].monsters[0];
			}

			return null;
		}

		/// <summary>
		/// Returns the existing timed boss; otherwise it asks each boss entry in turn to spawn one
		/// until an entry holds a monster.
		/// </summary>
		public MonsterController ForceSpawnTimedBossMonster()
		{
			MonsterController		timedBoss = GetSpawnedTimedBossMonster();
			if(timedBoss)
				return timedBoss;

			for(int i=0; i<timedSpawnList.Count; i++)
			{
				TimedSpawnData		timedData = timedSpawnList[i];
				if(!timedData.isBoss)
					continue;

				timedData.SpawnMonsters(1, this);
				if(timedData.monsters.Count > 0)
					return timedData.monsters[0];
			}

			return null;
		}

		#endregion

		#region SceneBoss Monster

		/// <summary>
		/// Unlike SpawnSceneBossMonster, this returns the existing boss instead of null.
		/// </summary>
		public MonsterController GetOrSpawnSceneBossMonster()
		{
			if(sceneBoss)
				return sceneBoss;

			return SpawnSceneBossMonster();
		}

		/// <summary>
		/// Returns null when a boss already exists or the prefab lacks a MonsterController.
		/// </summary>
		public MonsterController SpawnSceneBossMonster()
		{
			if(sceneBoss)
				return null;

			if(!sceneBossPrefab || !sceneBossPrefab.monsterController)
				return null;

			sceneBoss = SpawnMonster(sceneBossPrefab.monsterController, true);
			// Republishes the scene's spawnedSceneBoss value after sceneBoss changes.
			scene.UpdateData("spawnedSceneBoss", scene.spawnedSceneBoss);

			return sceneBoss;
		}

		/// <summary>
		/// Only sets each mimic entry's next spawn time to now; no monster is created here.
		/// </summary>
		public void SpawnMimic()
		{
			foreach(TimedSpawnData timedData in timedSpawnList)
			{
				if(!timedData.isMimic)
					continue;

				timedData.nextSpawnTime = Clock.Now;
			}
		}

		#endregion

		#region Spawned Objects

		protected virtual void OnSpawnedCharacter(CharController charController, bool startPosition = false)
		{
			// The character is listed before any placement, so it is tracked even when the scene
			// has no sceneRes.
			mSpawnedCharacters.Add(charController.character);
			charController.character.SetupCharacter();

			if(scene.sceneRes)
			{
				if(startPosition)
					charController.actor.position = scene.defaultTeleportTarget.targetPosition;
				else
					charController.actor.position = scene.sceneRes.GetRandomPosition();

				if(!charController.character.pathMover)
					CharacterManager.instance.AttachOtherPathMover(charController.character);

				charController.actor.Load();
				charController.actor.scene = scene;
				charController.character.pathMover.startPosition = charController.actor.position;

				// Under SceneTool every controller starts. Otherwise only monsters start, and only
				// while SceneLogic is in Play; players start in ProcessCompleteSpawnOtherPlayer.
				if(SceneTool.isPlaying)
					charController.PlayGame();
                else if(charController is MonsterController && SceneLogic.instance && SceneLogic.instance.status == SceneLogicStatus.Play)
                    charController.PlayGame();
			}
			else
			{
				// Without sceneRes the character is only reparented, with no placement, loading or
				// play.
				charController.rootTransform.SetParent(scene.transform);
            }

			// These subscriptions are undone in RemoveSpawnedCharacter.
			charController.character.onRemovedInstance.Add(OnRemoveCharacter);
			charController.character.onChangeStatus.Add(OnChangeCharacterStatus);

			if(charController.character.isMonster)
			{
				monsterPointScaler.valueOp = NorneFen.GDK.ValueOperator.AddMultiplied;
				monsterPointScaler.AffectsTo(charController.character.pointContainer);
				charController.character.pointContainer.UpdateValues(false);
			}
		}

		/// <summary>
		/// Reacts only to Dead. Respawn scenes keep dead characters listed. The killer is the top
		/// aggro entry, and a boss kill by the self player clears the scene and may teleport or add
		/// doll tower time.
		/// </summary>
		private void OnChangeCharacterStatus(Character character, CharacterStatus oldStatus)
		{
			if(character.status != CharacterStatus.Dead)
				return;

			if(!scene.sceneOptions.respawnScene)
				RemoveSpawnedCharacter(character);

			MonsterController	monster = character.monsterController;
			Character			killed = character.aggroList.GetMostAggroCharacter();
			if(monster)
			{
				monsterPointScaler.UnAffectsTo(character.pointContainer);

				if(killed && killed.isSelfPlayer && monster.isBoss)
				{
					killed.sceneData.SetCleared(scene);

					if(scene.sceneOptions.autoTeleportOnClear && scene.nextDifficultScene)
						D.selfController.AutoTeleportToNextScene();

					if(scene.sceneOptions.openDollTowerOnKillBoss && SceneManager.instance && SceneManager.instance.dollTowerTimeOnBossKill > 0.0f)
						killed.dollTowerTimerSignal.AddSignalTime(SceneManager.instance.dollTowerTimeOnBossKill, killed, true);
				}
			}
		}

		private void OnRemoveCharacter(ITemplateInstanceBase templateInstance)
		{
			RemoveSpawnedCharacter(templateInstance as Character);
		}

		/// <summary>
		/// The boss reference is cleared before the list lookup. An unlisted character is logged
		/// and ignored, with no respawn or event.
		/// </summary>
		private void RemoveSpawnedCharacter(Character character)
		{
			bool	removingBoss = false;
			if(sceneBoss && sceneBoss.character == character)
			{
				removingBoss = true;

				sceneBoss = null;
				scene.UpdateData("spawnedSceneBoss", scene.spawnedSceneBoss);
			}

			if(!mSpawnedCharacters.Remove(character))
			{
				Debug.LogError("SceneSpawnManager.RemoveSpawnedCharacter() error : can't find character (" + character.characterName + ") in scene (" + scene.templateName + ") !!!");
				return;
			}

			character.onRemovedInstance.Remove(OnRemoveCharacter);
			character.onChangeStatus.Remove(OnChangeCharacterStatus);

			MonsterController	monster = character.monsterController;
			if(monster)
			{
				TimedSpawnData	timedData;
				// Timed monsters report to their entry. Other monsters queue a respawn after
				// respawnTime, except the scene boss, which is never requeued here.
				if(mTimedMonsters.TryGetValue(monster, out timedData))
				{
					timedData.SetMonsterDead(monster, this);
					mTimedMonsters.Remove(monster);
				}
				else if(!removingBoss)
				{
					RespawnInfo info;
					info.templateId = character.templateId;
					info.respawnTime = Time.time + respawnTime;

					monsterRespawnInfo.Add(info);
				}
			}
			else
			{
				PlayerController	player = character.playerController;
				// Non-self players are dropped, announced, removed after their dead duration along
				// with their owner, and the respawn queue is topped up again.
				if(player && !player.isSelfPlayer)
				{
					Player			ownerPlayer = player.player;
					float			deadDuration = player.deadDuration;

					otherPlayers.Remove(player);

					onPlayerRemoved.Invoke(scene, player);

					if(CharacterManager.instance)
						CharacterManager.instance.RemoveInstance(character, true, deadDuration);

					if(ownerPlayer && PlayerManager.instance)
						PlayerManager.instance.RemoveInstance(ownerPlayer, true, deadDuration);

					SetupOtherPlayerRespawnInfo();
				}
			}
		}

		/// <summary>
		/// Orders entries by ascending respawnTime, so the earliest deadline sorts first.
		/// </summary>
		private int CompareRespawnInfo(RespawnInfo r1, RespawnInfo r2)
		{
			if(r1.respawnTime > r2.respawnTime)
				return 1;
			if(r1.respawnTime < r2.respawnTime)
				return -1;

			return 0;
		}

		#endregion
	}
}
