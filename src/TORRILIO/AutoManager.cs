/*
 * Handles two jobs: recovering from a lost network connection and simulating automatic hunting
 * over a span of time. Recovery starts from the disconnect callback or from per-frame polling in
 * Update. Either way the ProcessReconnect coroutine runs: it freezes game time, counts down to a
 * forced quit, and then plays the game fast-forward to catch up on the time spent waiting. The
 * simulation path (Simulate, ProcessSimulate) runs repeated search-and-fight rounds through a
 * shared SimCombat and writes its totals into a SimulationResult. ProcessShowRewardItems then
 * collects the combat history after a start time into a reward dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Util;
using NorneFen.Network;

namespace TORRILIO
{
	//=====================================================
	[System.Serializable]
	public class AutoSettings
	{
		/// <summary>
		/// Each component is a range: x is the minimum and y the maximum, both in seconds.
		/// </summary>
		public Vector2 searchingTimes = new Vector2(5, 7);
		public Vector2 monsterDamageScales = new Vector2(1, 2);
		/// <summary>
		/// Each read draws a new random value, so two reads in the same round can differ.
		/// </summary>
		public float searchingTime { get { return UnityEngine.Random.Range(searchingTimes.x, searchingTimes.y); } }
		/// <summary>
		/// Each read draws a new scale applied to the monster's damage; the default range 1 to 2
		/// lets a monster deal up to double damage.
		/// </summary>
		public float monsterDamageScale { get { return UnityEngine.Random.Range(monsterDamageScales.x, monsterDamageScales.y); } }
	}

	//=====================================================
	public class SimulationResult
	{
		/// <summary>
		/// Filled in once by ProcessSimulate. Empty when the run stopped only because the duration
		/// ran out.
		/// </summary>
		public string endReason = string.Empty;
		public int huntingBag;
		public int hpPotionDelta;
		public int mpPotionDelta;
		public int monsterCount;
		public float deltaEXP;
		/// <summary>
		/// Simulated seconds, which can exceed the requested duration by up to one search or tick
		/// step. elapsedMSeconds is the wall-clock time the run took.
		/// </summary>
		public float simulationTime;
		public long elapsedMSeconds;
	}

	//=====================================================
	public class AutoManager : ManagerBase<AutoManager>
    {
		#region Vars
		/// <summary>
		/// Seconds of unscaled time allowed for reconnection before QuitApplication is called.
		/// </summary>
		public float maxReconnectionTime = 30;
		/// <summary>
		/// Time scale applied after reconnecting, while the game catches up on the time lost during
		/// the outage.
		/// </summary>
		public float maxTimeScale = 5;
		[DialogType] public string disconnectionDialog = string.Empty;

		private UIDlgCommon mDisconnectionDialog;
		private float mDisconnectedTime;
        /// <summary>
        /// Holds two meanings in turn. While waiting, it accumulates unscaled seconds of outage.
        /// During fast-forward, it is the backlog still to be made up.
        /// </summary>
        private float mRemainFastForward;
		/// <summary>
		/// Set while ProcessReconnect runs, so that Update_Reconnection does not restart the
		/// coroutine every frame.
		/// </summary>
		private bool mIsReconnecting;
		#endregion

		#region Simulation Vars
		private List<NorneFen.GDK.CharacterSpawnData> mSceneMonsters = new List<NorneFen.GDK.CharacterSpawnData>();
		private ItemRefererList mRewardedItems = new ItemRefererList();
        private List<CharacterReferer> mKillerList = new List<CharacterReferer>();
        private ItemRefererList mDroppedItems = new ItemRefererList();
        /// <summary>
        /// One combat instance is reused for every simulation run. Simulations must not overlap,
        /// because each run overwrites its scene, flags and participants.
        /// </summary>
        private SimCombat mCombat = new SimCombat(null);
        #endregion

        #region Processes
        protected override void Awake()
        {
			// Cheat
			testDisconnect = false;

			base.Awake();
        }

        protected virtual void Start()
        {
            // Removed again in OnDestroy, so a destroyed manager is not called back on a later
            // disconnect.
            NetworkManager.onDisconnected.Add(OnDisconnected);
        }

        protected virtual void OnDestroy()
        {
			mRewardedItems.Clear();
            NetworkManager.onDisconnected.Remove(OnDisconnected);
        }

        protected virtual void Update()
        {
			Update_Reconnection();
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// Setters go through CheckUpdateData so that bound UI, such as the disconnection dialog,
        /// sees the change.
        /// </summary>
        [DataObservable]
		public string exitButtonText
		{
			get { return mExitButtonText; }
			set { this.CheckUpdateData("exitButtonText", ref mExitButtonText, value); }
		}
		private string mExitButtonText = string.Empty;

		[DataObservable]
		public string disconnectionDialogMessage
		{
			get { return mDisconnectionDialogMessage; }
			set { this.CheckUpdateData("disconnectionDialogMessage", ref mDisconnectionDialogMessage, value); }
		}
		private string mDisconnectionDialogMessage = string.Empty;
		#endregion

		#region Functions
		public bool testLoggedOut;

		/// <summary>
		/// The bool is only an inspector hook for the button; TestDisconnect does the work and sets
		/// it to true.
		/// </summary>
		[EditorButton("TestDisconnect")]
		public bool testDisconnect = false;
		public void TestDisconnect()
		{
			testDisconnect = true;
			OnDisconnected("Test");
		}

		[EditorButton("TestConnect")]
		public bool testConnect = false;
		public void TestConnect()
		{
			// Ends the waiting loop in ProcessReconnect, which then proceeds as if reconnected.
			testDisconnect = false;
		}

		/// <summary>
		/// Polls every frame as a fallback to the disconnect callback. It covers a connection that
		/// drops while in game without OnDisconnected starting recovery.
		/// </summary>
		private void Update_Reconnection()
		{
			if (mIsReconnecting || !NetworkManager.instance || !D.selfController)
				return;

			if (!NetworkManager.instance.isConnected && !NetworkManager.instance.isConnecting && D.selfController.isPlayingGame 
				&& !AppManager.isRestarting && !AppManager.isQuitting)
			{
				// Stopping by name before starting ensures only one ProcessReconnect instance
				// runs.
				StopCoroutine("ProcessReconnect");
				StartCoroutine("ProcessReconnect");
			}
		}

		/// <summary>
		/// An empty error is treated as a deliberate logout and gets the logout dialog. A non-empty
		/// error starts reconnection only while a game is in progress. Test mode skips both checks.
		/// </summary>
		private void OnDisconnected(string error)
		{
			// Resets the outage timestamp; ProcessReconnect sets it again when it starts.
			mDisconnectedTime = 0;

			if (AppManager.isQuitting || AppManager.isRestarting)
				return;

			if (!testDisconnect)
			{
				if (string.IsNullOrEmpty(error))
				{
					OpenLogoutDialog();
					return;
				}

				if (!D.selfController || !D.selfController.isPlayingGame)
					return;
			}

			StopCoroutine("ProcessReconnect");
			StartCoroutine("ProcessReconnect");
		}

		/// <summary>
		/// Builds a dialog that cannot be closed by the close button, Escape or its parent, so Quit
		/// is the only way out.
		/// </summary>
		private void OpenLogoutDialog()
		{
			var reason = UnAuthenticateReason.None;
			var user = LoginManager.instance.selfUser;
			// Falls back to the previous user so a logout reason is still shown after the current
			// user has been cleared.
			if (user == null)
				user = LoginManager.instance.lastSelfUser;
			if (user != null)
				reason = user.logoutReason;

			var dlg = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
			dlg.title = "Dialog/LoggedOut/Title";
			if (reason == UnAuthenticateReason.None)
				dlg.text = StringBuilderExtensions.Concat("Dialog/LoggedOut/Message");
			else
				dlg.text = LocalizationManager.instance.Get("Dialog/LoggedOut/Message") + "\n" + LocalizationManager.instance.Get("Message/UnAuthReason/" + reason.ToString());
			dlg.showClose = false;
			dlg.closeOnEscape = false;
			dlg.closeWithParent = false;
			dlg.AddLabelButton("Dialog/LoggedOut/Quit", true, OnClickQuit);
		}

		private IEnumerator ProcessReconnect()
		{
            if (debug) LogMon.Log("AutoManager.ProcessReconnect()");
            mIsReconnecting = true;
			mDisconnectedTime = Time.unscaledTime;

			// 다른 단말기에 접속해서 로그아웃 당한경우 처리
			if (LoginManager.instance.loginUserCount == 0 && LoginManager.instance.hasLoggedIn)
			{
				OpenLogoutDialog();
				while (true) yield return null;
			}

			// Opens the dialog once. A dialog still open from an earlier attempt is reused.
			if (!mDisconnectionDialog && !string.IsNullOrEmpty(disconnectionDialog))
				mDisconnectionDialog = DialogManager.instance.OpenDialog<UIDlgCommon>(disconnectionDialog, null);

			// Freezes scaled game time under this key while waiting, so the game does not advance
			// without a connection.
			TimerManager.SetTimeScale("AutoReconnection", 0);

			if (testDisconnect)
			{
				while (testDisconnect)
				{
					yield return null;
					// UpdateReconnect returns false when the app is quitting, restarting or has
					// timed out. The coroutine then clears its flag and ends without closing the
					// dialog or removing the zero time scale.
					if (!UpdateReconnect())
					{
						mIsReconnecting = false;
						yield break;
					}
				}
			}
			else
			{
				// Waits until the character exists, login has completed and no network data is
				// still loading.
				while (!D.selfCharacter || !LoginManager.instance.isLoggedIn || NetworkDataContainerExtension.CountLoadingNetworkData() > 0)
				{
					yield return null;
					if (!UpdateReconnect())
					{
						mIsReconnecting = false;
						yield break;
					}
				}
			}

			if (mDisconnectionDialog)
				mDisconnectionDialog.CloseDialog();

			// Fast forward
			if (!ManagerBase<TutorialManager>.instance.isPlayingTutorial && D.selfScene && !D.selfScene.sceneOptions.isTown)
			{
				TimerManager.SetTimeScale("AutoReconnection", maxTimeScale);
				while (mRemainFastForward > 0)
				{
					yield return null;
					// Adding unscaled time and subtracting scaled time drains the backlog by the
					// difference each frame. If scaled time runs five times faster, a 20 second
					// backlog clears in about 5 real seconds, since each frame removes four
					// unscaled frame times.
					mRemainFastForward += Time.unscaledDeltaTime;
					mRemainFastForward -= Time.deltaTime;
				}
			}

			// Runs on every path that reaches the end, so the zero or fast time scale never
			// outlives the coroutine.
			TimerManager.RemoveTimeScale("AutoReconnection");
			mRemainFastForward = 0;

			mIsReconnecting = false;
		}

		private void OnClickQuit(DialogBase dlg, object arg)
		{
			Application.Quit();
		}

		/// <summary>
		/// Called once per waiting frame. It advances the timeout, refreshes the countdown text and
		/// picks a status message for the disconnection dialog.
		/// </summary>
		private bool UpdateReconnect()
		{
			if (AppManager.isQuitting || AppManager.isRestarting)
				return false;

			// Counts real time, since scaled time is frozen at zero during the wait.
			mRemainFastForward += Time.unscaledDeltaTime;
			if (mRemainFastForward > maxReconnectionTime)
			{
				QuitApplication();
				return false;
			}

			// Remaining time is converted to whole milliseconds for display. With 30 allowed and
			// 12.4 elapsed, it shows a TimeSpan of 17600 ms.
			exitButtonText = LocalizationManager.instance.Format("Dialog/Disconnected/Exit", Generic.ToString(new System.TimeSpan(0, 0, 0, 0, Mathf.RoundToInt((maxReconnectionTime - mRemainFastForward) * 1000))));

			// Checks run from most to least specific: connecting, then logging in, then loading
			// data, then still disconnected, and finally a generic error.
			if (testDisconnect || NetworkManager.instance.isConnecting)
				disconnectionDialogMessage = LocalizationManager.instance.Get("Dialog/Disconnected/Message/Reconnecting");
			else if (testDisconnect || LoginManager.instance.isLoggingIn)
				disconnectionDialogMessage = LocalizationManager.instance.Get("Dialog/Disconnected/Message/LoggingIn");
			else if (D.selfCharacter && D.selfCharacter.IsLoadingNetworkData())
				disconnectionDialogMessage = LocalizationManager.instance.Get("Dialog/Disconnected/Message/Loading");
			else if (!NetworkManager.instance.isConnected)
				disconnectionDialogMessage = LocalizationManager.instance.Get("Dialog/Disconnected/Message/Reconnecting");
			else
				disconnectionDialogMessage = LocalizationManager.instance.Get("Dialog/Disconnected/Message/Error");

			return true;
		}

        public void QuitApplication()
        {
			// Forwards to the singleton, so time scales are cleared and the quit is logged even
			// when called on a stray copy.
			if (instance != this)
			{
				instance.QuitApplication();
				return;
			}
        
            LogMon.Log("<b>AutoManager.QuitApplication()</b>");
			// Clears every time scale before quitting, not just the reconnection one.
			TimerManager.ClearTimeScale();
            Application.Quit();
        }
		#endregion

		#region Simulation
		[EditorButton("ClearHuntingStat")]
		public bool clearHuntingStat = false;
		/// <summary>
		/// Removes the stored hunting statistics for each monster template that can spawn in the
		/// test scene.
		/// </summary>
		public void ClearHuntingStat()
		{
			if (!D.selfCharacter || !testSimulationScene || !testSimulationScene.spawnManager)
				return;

			for (int i = 0; i < testSimulationScene.spawnManager.spawnDataList.Count; i++)
			{
				var character = testSimulationScene.spawnManager.spawnDataList[i].character as Character;
				if (character)
					D.selfCharacter.huntingStats.RemoveStat(character.templateId);
			}
		}

		public bool testUnbeatable = false;
		[EditorButton("TestSimulation")]
		public bool testSimulation = false;
		[Template(typeof(Scene))] 
		public Scene testSimulationScene;
		public float simulationTick = 1f;
		public float testSimulationTime = 1200;
		/// <summary>
		/// Editor helper. It runs a simulation in the test scene, adds a fake PK encounter, and
		/// shows the resulting rewards.
		/// </summary>
		public void TestSimulation()
		{
			// Falls back to the dungeon matching the character's dungeon level when no test scene
			// is set.
			if (!testSimulationScene && D.selfCharacter)
				testSimulationScene = SceneManager.instance.GetTemplate(SceneManager.instance.GetDungeonByLevel(D.selfCharacter.dungeonLevel)) as Scene;
			if (!D.selfCharacter || !testSimulationScene || !testSimulationScene.spawnManager)
				return;

			long elapsedMSeconds = 0;
			D.selfCharacter.unbeatable = testUnbeatable;
			// testSimulationTime is in seconds; dividing by 60 turns it into minutes for the start
			// time. The seed of 0 makes the run repeatable.
			Simulate(D.selfCharacter, testSimulationScene, Clock.UtcNow.AddMinutes(-testSimulationTime / 60), testSimulationTime, 0, ref elapsedMSeconds);
			D.selfCharacter.unbeatable = false;

			var combat = D.selfCharacter.combatHistory.lastCombatEvent;
            var vsCharacter = CharacterManager.instance.CreateInstance(D.selfCharacter.templateId, System.Guid.NewGuid()) as Character;
            vsCharacter.characterName = "TestPlayer";
            vsCharacter.levelContainer.Level = D.selfCharacter.levelContainer.Level;
			// The PK event is opened against a temporary copy of the player. It is given the last
			// combat event's dropped items and then committed as a win or a loss at random, with
			// even odds.
			var vsCombat = D.selfCharacter.combatHistory.AddPKEvent(vsCharacter, testSimulationScene, Clock.UtcNow);
			if (combat != null)
			{
				foreach (var dropItem in combat.dropItems)
					D.selfCharacter.combatHistory.AddPKItem(vsCharacter.instanceId, dropItem.item.templateId, dropItem.itemCount, Clock.UtcNow);
			}
			if (Random.Range(0, 1f) < 0.5f)
				D.selfCharacter.combatHistory.CommitPKEvent(vsCharacter, testSimulationScene, CombatResult.PK_Lose, null, Clock.UtcNow);
			else
				D.selfCharacter.combatHistory.CommitPKEvent(vsCharacter, testSimulationScene, CombatResult.PK_Win, null, Clock.UtcNow);
			// The temporary opponent is only needed to record the event and is removed right away.
			CharacterManager.instance.RemoveInstance(vsCharacter);
			ShowRewardItems(Clock.UtcNow.AddMinutes(-testSimulationTime), testSimulationScene);
		}

		[EditorButton("TestRewardItem")]
		public bool testRewardItem = false;
		public float testRewardMinutes = 240;
		public void TestRewardItem()
		{
			if (!testSimulationScene && D.selfCharacter)
				testSimulationScene = SceneManager.instance.GetTemplate(SceneManager.instance.GetDungeonByLevel(D.selfCharacter.dungeonLevel)) as Scene;
			ShowRewardItems(Clock.UtcNow.AddMinutes(-testRewardMinutes), testSimulationScene);
		}

		/// <summary>
		/// Runs ProcessSimulate to completion in one call. A yield duration of 0 means the iterator
		/// never yields mid-loop. Returns simulated seconds and passes back real milliseconds
		/// through elapsedMSeconds.
		/// </summary>
		public float Simulate(Character character, Scene scene, System.DateTime startTime, float duration, int simulationSeed, ref long elapsedMSeconds, bool simulateTimeOnly = false)
		{
			var simulationResult = new SimulationResult();
			var simulationResults = new SimulationResult[] { simulationResult };
			var simulationTimes = new float[2];
			// The result array serves as an output slot, because iterator methods cannot take ref
			// or out parameters.
			var itr = ProcessSimulate(character, scene, startTime, duration, simulationSeed, 0, simulateTimeOnly, simulationResults);
			while (itr.MoveNext()) { }
			elapsedMSeconds = simulationResults[0].elapsedMSeconds;

			return simulationResults[0].simulationTime;
		}

		/// <summary>
		/// Each round adds a random search time, picks a random monster, and fights it tick by tick
		/// until the fight ends or time runs out. The character's death, falling to the portal
		/// health threshold, or a full hunting bag ends the run early. With yieldDuration above
		/// zero it yields after that much real time, so it can run as a coroutine.
		/// </summary>
		public IEnumerator ProcessSimulate(Character character, Scene scene, System.DateTime startTime, float duration, int simulationSeed, 
			float yieldDuration = 0.1f, bool simulateTimeOnly = false, SimulationResult[] simulationResult = null)
		{
			// A missing character or scene, or a scene with nothing to spawn, logs an empty
			// simulation and ends without producing a result.
			if (!character || !scene || !scene.spawnManager || scene.spawnManager.spawnDataCount == 0)
			{
                if (character && character.useSystemLog)
                {
    				character.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Empty", string.Empty, new string[] { });
                }
				yield break;
			}

			if (simulationResult == null || simulationResult.Length == 0)
				simulationResult = new SimulationResult[] { new SimulationResult() };

			// Commits any hunting event still open, so events from this run are recorded
			// separately.
			character.combatHistory.CommitHuntingEvent(null);
			float simulationTime = 0f;

			var stopWatch = new System.Diagnostics.Stopwatch();
			stopWatch.Start();

			mCombat.scene = scene;
			mCombat.debug = debug;
            mCombat.simulateTimeOnly = simulateTimeOnly;
            if (character == D.selfCharacter) character.playerController.isAutoPlaying = true;
			
			string endReason = string.Empty;
			float oldExp = character.levelContainer.EXP;
			int monsterCount = 0;
			int oldHpPotion = character.autoItemSlot1.totalCount;
			int oldMpPotion = character.autoItemSlot2.totalCount;
            character.playerController.isSimulating = true;
            character.playerController.isSimulatingTimeOnly = simulateTimeOnly;
            character.playerController.simulatingScene = scene;
			// The simulated clock starts at startTime; other code can read it through the player
			// controller while isSimulating is set.
			character.playerController.simulatingTime = startTime;

			// A fixed seed makes the same inputs produce the same outcome. The generator is
			// reseeded from the clock at the end so normal play stays random.
			Random.InitState(simulationSeed);

			// Zero duration means no time limit, so only an end condition can stop the loop.
			if (duration == 0)
				duration = float.MaxValue;
			long lastElapsedMilliseconds = stopWatch.ElapsedMilliseconds;

			// In time-only mode, data updates are paused and all combat changes are rolled back
			// afterwards.
			if (simulateTimeOnly) ManagerBase<DataManager>.instance.PauseUpdateData("Simulation");
			mCombat.Setup(character, null);
			while (duration > simulationTime)
			{
				var ended = false;
				var search = scene.autoSettings.searchingTime;
				// Search time is charged before the monster is picked, so a skipped boss still
				// uses up time.
				simulationTime += search;
				if (duration <= 0)
					break;

				mCombat.AddTime(search);
				var monster = scene.GetRandomMonster();
                // Boss monsters are not simulated; the round is dropped and a new search begins.
                if (monster.isBoss)
                {
        			LogMon.LogError("BOSS!!!");
                    continue;
                }

				monsterCount++;
				mCombat.Setup(character, monster.character);
				mCombat.character2.damageScale = scene.autoSettings.monsterDamageScale;

				// Each step charges one simulationTick. With a 1 second tick and 6 seconds of
				// search, a 1200 second run allows at most 1194 ticks of fighting after the first
				// search.
				while (duration > simulationTime)
				{
					simulationTime += simulationTick;
					if (!mCombat.Simulate(simulationTick))
						break;
				}

				if (debug && character == D.selfCharacter)
				{
					// The stopwatch is paused around logging so debug output does not count toward
					// elapsed time or the yield check.
					stopWatch.Stop();
					LogMon.Log("<color=00ff00>AutoManager.Simulate() : Character (" + character.characterName + "), Scene (" + scene.templateName + "), Elapsed (" + simulationTime + " / " + duration + ")</color>\n" + mCombat.logs);
					stopWatch.Start();
				}

                // Kills are recorded only in full runs. Clearing the monster readies the combat
                // for the next Setup.
                if (!simulateTimeOnly && mCombat.character2.hpRate <= 0)
				{
					character.huntingStats.AddKillCount(mCombat.character2.character.templateId, 1);
					mCombat.character2.Clear();
				}

				if (mCombat.character1.hpRate <= 0)
				{
					endReason = "Dead";
					ended = true;
				}
				else if (mCombat.character1.hpRate <= mCombat.character1.character.autoItemSlot3.rateToCheck)
				{
					endReason = "Portal";
					ended = true;
				}

				// Checked after the health checks, so a full bag overrides Dead or Portal as the
				// end reason.
				if (character.huntingBag && character.huntingBag.emptySlots <= 0)
				{
					endReason = "HuntingBagFull";
					ended = true;
				}

				if (ended)
					break;

				// Yields after yieldDuration seconds of real work since the last yield. The 0.1
				// default gives up the frame after about 100 ms.
				if (yieldDuration > 0 && stopWatch.ElapsedMilliseconds - lastElapsedMilliseconds > yieldDuration * 1000)
				{
					yield return null;
					lastElapsedMilliseconds = stopWatch.ElapsedMilliseconds;
				}
			}
			stopWatch.Stop();

			// Only the first array slot is written, whatever the array length.
			simulationResult[0].endReason = endReason;
			simulationResult[0].deltaEXP = mCombat.character1.bonusExp;
			simulationResult[0].hpPotionDelta = mCombat.character1.hpItemGroup != null ? mCombat.character1.hpItemGroup.deltaCount : 0;
			simulationResult[0].mpPotionDelta = mCombat.character1.mpItemGroup != null ? mCombat.character1.mpItemGroup.deltaCount : 0;
			simulationResult[0].monsterCount = monsterCount;
			simulationResult[0].huntingBag = character.huntingBag.occupiedSlots;
			simulationResult[0].simulationTime = simulationTime;
			simulationResult[0].elapsedMSeconds = stopWatch.ElapsedMilliseconds;

            if (simulateTimeOnly)
            {
    			mCombat.Rollback();
                ManagerBase<DataManager>.instance.ResumeUpdateData("Simulation");
            }
            else
            {
    			// A full run keeps its combat changes; Complete runs after Commit.
    			mCombat.Commit();
    			mCombat.Complete();
                if (debug) LogMon.Log("<color=00ff00>AutoManager.Simulate() : Character (" + character.characterName + "), Scene (" + scene.templateName + "), Elapsed (" + simulationTime + " / " + duration + ")</color>\n" + mCombat.logs);
            }
			mCombat.Clear();

            if (!simulateTimeOnly)
            {
				// Moves the simulated clock to the end of the run before committing the hunting
				// event, so the event carries the simulated end time.
				character.playerController.simulatingTime = startTime.AddSeconds(simulationTime);
				character.combatHistory.CommitHuntingEvent(null);
				if (character.useSystemLog)
				{
					character.AddSystemLog(NetworkSystemLogLevel.Information, "AutoSimulation.Result", string.Empty, new string[] {
						"Duration", duration.ToString(),
						"MonsterCount", monsterCount.ToString(),
						"HPPotion", (character.autoItemSlot1.totalCount - oldHpPotion).ToString(),
						"MPPotion", (character.autoItemSlot2.totalCount - oldMpPotion).ToString(),
						"EXP", simulationResult[0].deltaEXP.ToString(),
						"Status", character.status.ToString(),
						"HuntingBag", character.huntingBag.occupiedSlots.ToString(),
						"SimulationSeed", simulationSeed.ToString(),
						"Elapsed", stopWatch.ElapsedMilliseconds.ToString(),
						"EndReason", endReason,
					}).AddLogValues(scene, "Scene");
				}
            }

            if (debug && character == D.selfCharacter)
            {
                LogMon.Log("<color=00ff00>AutoManager.Simulate() : Character (" + character.characterName + "), Scene (" + scene.templateName + "), Elapsed (" + simulationTime + " / " + duration
                    + "), MonsterCount (" + monsterCount + "), EXP (" + simulationResult[0].deltaEXP + ") </color>");
            }

            // Clears every simulation flag on the controller, so afterwards the character acts in
            // real time again.
            if (character == D.selfCharacter) character.playerController.isAutoPlaying = false;
			character.playerController.isSimulating = false;
			character.playerController.isSimulatingTimeOnly = false;
			character.playerController.simulatingTime = System.DateTime.MinValue;
			character.playerController.simulatingScene = null;
            // Refills points when the scene the character's actor is in requires full points.
            if (character.actor.scene && character.actor.scene.sceneOptions.setFullPoints) character.pointContainer.SetFull();

            Random.InitState((int)Clock.UtcNow.Ticks);
		}

		/// <summary>
		/// Settles a simulated PK result between two characters within the scene's difficulty. A
		/// win happens at a random moment in the second half of the simulated time: the opponent
		/// gathers loot from vsKillCount kills and then drops it to the character. A loss happens
		/// at the end, and the character drops to the opponent. Any other result changes only the
		/// flags, which are set and reset.
		/// </summary>
		public void SimulateCombat(Character character, CombatResult combatResult, Character vsCharacter, int vsKillCount, Scene scene, System.DateTime startTime, float simulatedTime)
		{
			character.playerController.isSimulating = true;
			character.playerController.simulatingScene = scene;
			// The opponent is placed at the scene's difficulty level for both dungeon and master
			// dungeon level, so their pickups match the scene.
			vsCharacter.dungeonLevel = scene.difficultyLevel;
			vsCharacter.dungeonMasterLevel = scene.difficultyLevel;
			vsCharacter.playerController.isSimulating = true;
			vsCharacter.playerController.simulatingScene = scene;

			switch (combatResult)
			{
				case CombatResult.PK_Win:
				case CombatResult.PK_Win_Portal:
					// For 600 simulated seconds, the encounter time falls between 300 and 600
					// seconds after startTime.
					var vsTime = startTime.AddSeconds(Random.Range(simulatedTime * 0.5f, simulatedTime));
					character.playerController.simulatingTime = vsTime;
					vsCharacter.playerController.simulatingTime = vsTime;
					vsCharacter.PickupItems(scene, vsKillCount);
                    vsCharacter.controller.DropItems(character, 1f);
					break;

				case CombatResult.PK_Lose:
				case CombatResult.PK_Lose_Portal:
					var time = startTime.AddSeconds(simulatedTime);
					character.playerController.simulatingTime = time;
					vsCharacter.playerController.simulatingTime = time;
					
                    character.controller.DropItems(vsCharacter, 1f);
					break;
			}

			character.playerController.isSimulating = false;
			character.playerController.simulatingScene = null;
			vsCharacter.playerController.isSimulating = false;
			vsCharacter.playerController.simulatingScene = null;
		}

        public void ShowRewardItems(System.DateTime startTime, Scene scene)
        {
			if (debug)
				LogMon.Log("AutoManager.ShowRewardItems() : startTimeLocal(" + startTime.ToLocalTime() + "), scene(" + (scene ? scene.debugInfo : string.Empty) + ")");

			StartCoroutine(ProcessShowRewardItems(startTime, scene));
        }

		[DialogType]
		public string simulationRewardDialog = "RewardItem";
		/// <summary>
		/// Sums item changes from combat events at or after startTime. Ordinary hunting events add
		/// their drops. PK and drop events record the opponent and the dropped items, and events
		/// where the character dropped items subtract them from the rewards.
		/// </summary>
		private IEnumerator ProcessShowRewardItems(System.DateTime startTime, Scene scene)
		{
			// Refreshes the history first so the scan sees the latest events.
			D.selfCharacter.combatHistory.RefreshCombatEvents(true);
			// These lists are member fields reused between calls, so they are emptied before each
			// scan.
			mRewardedItems.Clear();
            mKillerList.Clear();
            mDroppedItems.Clear();
			var combatEvents = D.selfCharacter.combatHistory.combatEventList;
            var isKillEvent = false;
			for (int a = combatEvents.Count - 1; a >= 0; a--)
			{
				var combatEvent = combatEvents[a];
				// Older events are skipped with continue, not break, so the scan does not depend
				// on the list's order.
				if (combatEvent.utcTime < startTime)
					continue;

                if (combatEvent.isPKEvent || combatEvent.isDropped)
                {
                    // Overwritten by each PK or drop event, so the dialog's flag comes from the
                    // last such event scanned, the one with the lowest index.
                    isKillEvent = combatEvent.isWon;
                    mKillerList.Add(new CharacterReferer(combatEvent.vsCharacterTemplateId, combatEvent.vsCharacterName));

                    for (int b = 0; b < combatEvent.dropItems.Count; b++)
                    {
                        mDroppedItems.AddItem(combatEvent.dropItems[b].templateGuid, combatEvent.dropItems[b].itemCount);
                        if (combatEvent.isDropped)
                        {
                            mRewardedItems.AddItem(combatEvent.dropItems[b].templateGuid, -combatEvent.dropItems[b].itemCount);
                        }
                    }
                }
                else
                {
    				for (int b = 0; b < combatEvent.dropItems.Count; b++)
                    {
    					mRewardedItems.AddItem(combatEvent.dropItems[b].templateGuid, combatEvent.dropItems[b].itemCount);
                    }
                }
			}

            // Waits for any scene load to finish before opening the reward dialog.
            while (ManagerBase<DialogManager>.instance.isLoadingScene)
                yield return null;

			var dlg = UIDlgRewardItem.Play(mRewardedItems, simulationRewardDialog, scene, mDroppedItems, mKillerList, false, true);
            dlg.isKillEvent = isKillEvent;
			mRewardedItems.Clear();
		}
		#endregion
    }
}
