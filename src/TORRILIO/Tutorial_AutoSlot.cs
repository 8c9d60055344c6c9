/*
 * Runs the in-game tutorials for the local character and records whether the auto-slot bar editor
 * tutorial is done. Tutorial_AutoSlot keeps a saved completion flag and an observable playing
 * flag, and gates opening and closing the bar editor. TutorialManager registers five steps and
 * waits until the local character has loaded. It then loads saved progress once and, on every
 * scene change, checks the steps in a fixed order and runs the first one that fits as a coroutine.
 * currentStep holds the running step and controls whether Escape closes dialogs, and monster drops
 * by the local character can gain tutorial and kill-count reward items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using UnityEngine;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using NorneFen.Util;
using Newtonsoft.Json;

namespace TORRILIO
{
	/// <summary>
	/// Because of OptIn, only isComplete is written to JSON; isPlaying is observable but not
	/// persisted.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class Tutorial_AutoSlot : LoginUserDataBase, IDataContainer
	{
		private bool mIsPlaying;

		/// <summary>
		/// Assigning this field directly skips the SaveData call made by the isComplete setter.
		/// </summary>
		public bool _isComplete;

		public override string KEY
		{
			get
			{
				return "Tutorial_AutoSlot";
			}
		}

		public override LoginUser loginUser
		{
			get
			{
				return D.selfPlayer ? D.selfPlayer.loginUser : null;
			}
		}

		[DataObservable]
		public bool isPlaying
		{
			get
			{
				return mIsPlaying;
			}
			set
			{
				this.CheckUpdateData("isPlaying", ref mIsPlaying, value);
			}
		}

		[JsonProperty]
		public bool isComplete
		{
			get
			{
				return _isComplete;
			}
			set
			{
				// Equal values return early, so SaveData(true) runs only when the flag really
				// changes.
				if (isComplete == value)
					return;

				_isComplete = value;
				SaveData(true);
			}
		}

		/// <summary>
		/// Shows the bar editor and marks the tutorial as playing, but only when it is not complete
		/// and the local character is in a scene that is not a town. It does not check isPlaying,
		/// so a repeated call sets showBarEditor again.
		/// </summary>
		public void CheckPlay()
		{
			if (isComplete == true)
				return;

			if (!D.selfCharacter || !D.selfCharacter.actor.scene || D.selfCharacter.actor.scene.sceneOptions.isTown == true)
				return;

			if (DataProxy.instance)
				DataProxy.instance.showBarEditor = true;
			isPlaying = true;
		}

		/// <summary>
		/// Blocks the bar editor only in a town before completion; with no scene, or once complete,
		/// it returns true.
		/// </summary>
		public bool CheckOpenBarEditor()
		{
			if (isComplete == false && D.selfScene && D.selfScene.sceneOptions.isTown == true)
				return false;
			return true;
		}

		/// <summary>
		/// True means the editor may close now. While the tutorial is playing and not complete, it
		/// opens a confirm dialog and returns false, and the actual close happens in
		/// OnConfirmCloseBarEditor.
		/// </summary>
		public bool CheckCloseBarEditor()
		{
			if (isPlaying == false)
				return true;
			if (isComplete == true)
				return true;

			// 튜토리얼 중지하시겠습니까 물어볼까
			UIDlgCommon dlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
			dlgCommon.title = string.Empty;
			dlgCommon.text = "Tutorial/AutoSlot/CloseBarEditor";
			// "No" has no callback, so declining leaves the editor open and the tutorial playing.
			dlgCommon.AddLabelButton("Button/No", true, null);
			dlgCommon.AddLabelButton("Button/Yes", true, OnConfirmCloseBarEditor);
			return false;
		}

		/// <summary>
		/// Hides the editor and clears isPlaying, and setting isComplete saves, so later CheckPlay
		/// calls do nothing.
		/// </summary>
		private void OnConfirmCloseBarEditor(DialogBase dlg, object arg)
		{
			if (DataProxy.instance)
				DataProxy.instance.showBarEditor = false;
			isPlaying = false;
			isComplete = true;
		}
	}

	public class TutorialManager : ManagerBase<TutorialManager>
	{
		public Shader flickerShader;
		public Material flickerMaterial;

		public float dialogFadeTime = 1.0f;
		public float dialogGapTime = 0.1f;

		/// <summary>
		/// Reward items granted when the character's kill count equals killCount.
		/// </summary>
		[Serializable]
		public class KillCountItem
		{
			public int killCount;
			public List<ItemReferer> rewardItem = new List<ItemReferer>();
		}
		public List<KillCountItem> killCountItems = new List<KillCountItem>();
		/// <summary>
		/// Filled from killCountItems in OnPostAwake; two entries with the same killCount make
		/// Dictionary.Add throw there.
		/// </summary>
		private Dictionary<int, KillCountItem> mKillCountItemDict = new Dictionary<int, KillCountItem>();

		[NonSerialized]
		public ItemReferer tutorialRewardDropItem = new ItemReferer();

		public bool skipTutorial { get; set; }
		public bool autoPlayTutorial;
		private TutorialStep mCurrentStep;
		public TutorialStep currentStep
		{
			get
			{
				return mCurrentStep;
			}
			// Only a real change reports isPlayingTutorial and turns off closing dialogs with
			// Escape while a step is active. The restart coroutines write mCurrentStep directly,
			// which skips both updates.
			set
			{
				if (mCurrentStep == value)
					return;
				mCurrentStep = value;
				this.UpdateData("isPlayingTutorial", isPlayingTutorial);
				DialogManager.instance._closeOnEscape = !isPlayingTutorial;
			}
		}
		[DataObservable]
		public bool isPlayingTutorial
		{
			get
			{
				return currentStep != null;
			}
		}

		/// <summary>
		/// Filled in OnPostAwake in the order Chastel, Hunting, Return, Boss, PKZone.
		/// ProcessCheckTutorial only checks the first three, so Boss and PKZone start here only
		/// through PlayTestTutorial.
		/// </summary>
		private List<TutorialStep> mTutorials = new List<TutorialStep>();

		// Steps
		public TutorialStep_Chastel stepChastel = new TutorialStep_Chastel();
		public TutorialStep_Hunting stepHunting = new TutorialStep_Hunting();
		public TutorialStep_Return stepReturn = new TutorialStep_Return();
		public TutorialStep_Boss stepBoss = new TutorialStep_Boss();
		public TutorialStep_PKZone stepPKZone = new TutorialStep_PKZone();

		// AutoSlot
		[DataObservable]
		public Tutorial_AutoSlot tutorialAutoSlot = new Tutorial_AutoSlot();

		// TEST
		[EditorButton("ResetTutorial")]
		public bool resetTutorial;
		public int killCount;
		[EditorButton("SetKillCount")]
		public bool setKillCount;

		[KeySelection(typeof(TutorialManager), "GetTutorialSteps")]
		public string testTutorial;
		[EditorButton("PlayTestTutorial")]
		public bool playTestTutorial;

		/// <summary>
		/// Gates OnChangeScene; set once ProcessSetup has called LoadData and cleared on every
		/// session restart.
		/// </summary>
		private bool mIsLoadedData;

		public override void OnPostAwake()
		{
			base.OnPostAwake();

			mTutorials.Add(stepChastel);
			mTutorials.Add(stepHunting);
			mTutorials.Add(stepReturn);
			mTutorials.Add(stepBoss);
			mTutorials.Add(stepPKZone);

			for (int i = 0; i < killCountItems.Count; i++)
			{
				mKillCountItemDict.Add(killCountItems[i].killCount, killCountItems[i]);
			}

			// A static event, so OnDestroy must remove it to stop a destroyed manager from
			// receiving drops.
			MonsterController.onDropItems.Add(OnMonsterDropItems);

			// A material is built from the shader only when none was assigned.
			if (!flickerMaterial && flickerShader)
				flickerMaterial = new Material(flickerShader);
		}

		protected virtual void Start()
		{
			StartCoroutine(ProcessSetup());
		}


		protected virtual void Update()
		{

		}


		/// <summary>
		/// If Escape was pressed this frame, freezes time under a key that includes the caller
		/// name, runs the quit prompt, waits for it and removes that time scale. Otherwise it only
		/// waits for a quit already in progress, so tutorial progress pauses behind the prompt.
		/// </summary>
		public IEnumerator ProcessQuit(string from)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (TimerManager.instance)
					TimerManager.SetTimeScale("Tutorial.Quit." + from, 0.0f);

				AppManager.instance.PlayQuit();
				while (AppManager.instance.isPlayingQuit)
					yield return null;

				if (TimerManager.instance)
					TimerManager.RemoveTimeScale("Tutorial.Quit." + from);
			}
			else
			{
				while (AppManager.instance && AppManager.instance.isPlayingQuit)
					yield return null;
			}
		}

		/// <summary>
		/// Unsubscribes from the character and resets every step so that the next ProcessSetup
		/// subscribes again on the new session.
		/// </summary>
		public override IEnumerator _ProcessRestart_EndSession()
		{
			if (D.selfCharacter)
			{
				if (D.selfCharacter.huntingBag)
					D.selfCharacter.huntingBag.onChangeItem.Remove(OnChangeHuntingBag);
				if (D.selfCharacter.actor)
					D.selfCharacter.actor.onChangeScene.Remove(OnChangeScene);
			}

			skipTutorial = false;
			mIsLoadedData = false;
			mCurrentStep = null;
			foreach (var step in mTutorials)
			{
				step.Reset();
			}
			yield break;
		}

		public override IEnumerator _ProcessRestart_StartSession()
		{
			skipTutorial = false;
			mIsLoadedData = false;
			mCurrentStep = null;
			StartCoroutine(ProcessSetup());
			yield break;
		}

		/// <summary>
		/// Does nothing when skipping, then waits until the character and its network and sub data
		/// have loaded. Test mode stops before any subscription. Calling OnChangeScene at the end
		/// checks the current scene at once instead of waiting for the next scene change.
		/// </summary>
		protected virtual IEnumerator ProcessSetup()
		{
			if (skipTutorial == true)
				yield break;

			while (!D.selfCharacter || D.selfCharacter.IsLoadingNetworkData() || D.selfCharacter.IsLoadingSubData())
				yield return null;

			if (SceneTool.isTestMode == true)
				yield break;
			if (mIsLoadedData == false)
			{
				LoadData();
				mIsLoadedData = true;
			}

			D.selfCharacter.actor.onChangeScene.Add(OnChangeScene);
			// The hunting bag is watched only when kill-count rewards exist.
			if (killCountItems.Count > 0)
				D.selfCharacter.huntingBag.onChangeItem.Add(OnChangeHuntingBag);

			OnChangeScene(D.selfCharacter.actor, null);
		}

		protected virtual void OnDestroy()
		{
			MonsterController.onDropItems.Remove(OnMonsterDropItems);
			if (D.selfCharacter)
			{
				if (D.selfCharacter.huntingBag)
					D.selfCharacter.huntingBag.onChangeItem.Remove(OnChangeHuntingBag);
				if (D.selfCharacter.actor)
					D.selfCharacter.actor.onChangeScene.Remove(OnChangeScene);
			}
		}

		/// <summary>
		/// The auto-slot data loads first, then each step is reset before loading so no earlier
		/// session state remains.
		/// </summary>
		private void LoadData()
		{
			tutorialAutoSlot.LoadData();

			for (int i = 0; i < mTutorials.Count; i++)
			{
				mTutorials[i].Reset();
				mTutorials[i].LoadData();
			}
		}


		/// <summary>
		/// Refuses to start while another step is current, and waits for dialog scene loading and
		/// waiting to finish. After each wait it runs a quit check and stops if the app is no
		/// longer playing. Setting currentStep goes through the setter so Escape handling follows
		/// the tutorial.
		/// </summary>
		private IEnumerator ProcessPlayTutorial(TutorialStep step)
		{
			if (AppManager.debugMode == true)
				LogMon.Log("TutorialManager.ProcessPlayTutorial() : Name(" + step.tutorialName + ")", null);

			yield return ProcessQuit("ProcessPlayTutorial_1");

			if (AppManager.IsPlaying == false)
				yield break;

			if (currentStep != null)
			{
				LogMon.LogError("TutorialManager.ProcessPlayTutorial() error : tutorial (" + currentStep.ToString() + ") is already playing !!!", null);
				yield break;
			}

			while (DialogManager.instance.isLoadingScene || DialogManager.instance.isWaiting)
				yield return null;

			yield return ProcessQuit("ProcessPlayTutorial_2");

			if (AppManager.IsPlaying == false)
				yield break;

			currentStep = step;

			var stepProcess = currentStep.ProcessTutorial();
			// Driving the step's enumerator by hand lets a quit check run after every value the
			// step yields.
			while (stepProcess.MoveNext())
			{
				yield return stepProcess.Current;

				yield return ProcessQuit("ProcessPlayTutorial_3");

				if (AppManager.IsPlaying == false)
					yield break;
			}

			// Close
			if (UIDlgTutorial.instance)
				UIDlgTutorial.instance.CloseDialog();

			currentStep = null;
			yield return null;
			step.Release();
		}

		private void OnChangeHuntingBag(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
		{
		}


		/// <summary>
		/// Ignored while quitting, when skipping, or before saved progress is loaded, so no step is
		/// chosen from missing data.
		/// </summary>
		private void OnChangeScene(ISceneObject sceneObject, NorneFen.GDK.Scene oldScene)
		{
			if (AppManager.isQuitting == true)
				return;

			if (skipTutorial == true)
				return;


			if (mIsLoadedData == false)
				return;

			StartCoroutine(ProcessCheckTutorial());
		}

		private bool mCheckingTutorial;
		/// <summary>
		/// mCheckingTutorial stops overlapping checks, and every exit path clears it. Priority is
		/// Chastel, then Hunting, then Return. When none fits and Hunting is complete, the
		/// auto-slot tutorial is offered instead.
		/// </summary>
		private IEnumerator ProcessCheckTutorial()
		{
			if (mCheckingTutorial == true)
				yield break;

			mCheckingTutorial = true;

			while (D.selfController == null || !D.selfController.isPlayingGame)
			{
				yield return null;
			}

			Scene scene = D.selfScene;
			if (!scene)
			{
				mCheckingTutorial = false;
				yield break;
			}

			if (isPlayingTutorial)
			{
				mCheckingTutorial = false;
				yield break;
			}

			if (stepChastel.IsProperTutorial(scene))
			{
				StartCoroutine(ProcessPlayTutorial(stepChastel));
			}
			else if (stepHunting.IsProperTutorial(scene))
			{
				StartCoroutine(ProcessPlayTutorial(stepHunting));
			}
			else if (stepReturn.IsProperTutorial(scene))
			{
				StartCoroutine(ProcessPlayTutorial(stepReturn));
			}
			else
			{
				if (stepHunting.isComplete == true)
					tutorialAutoSlot.CheckPlay();
			}

			mCheckingTutorial = false;
		}

		/// <summary>
		/// Calls on a non-singleton instance are forwarded to the singleton. StopAllCoroutines ends
		/// the running step and any pending check before the step is logged, marked skipped and
		/// complete, and released.
		/// </summary>
		public void OnClickSkip()
		{
			if (TutorialManager.instance != this)
			{
				TutorialManager.instance.OnClickSkip();
				return;
			}

			StopAllCoroutines();

			if (currentStep != null)
			{
				if (D.selfCharacter)
					D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "Tutorial.Skip", string.Empty, "Step", currentStep.tutorialName, "Description", currentStep.currentDescription, "Number", currentStep.currentNumber.ToString());
				if (NorneFen.Analytics.AnalyticsManager.instance)
					NorneFen.Analytics.AnalyticsManager.instance.LogEvent("Tutorial", string.Format("Skip-{0}/{1}", currentStep.tutorialName, currentStep.currentDescription), "Skip Tutorial", currentStep.currentNumber);

				currentStep.isSkip = true;
				currentStep.isComplete = true;
				currentStep.Release();

				// A skipped Hunting step counts as complete, so the auto-slot tutorial is offered
				// right away, as ProcessCheckTutorial would do.
				if (currentStep == stepHunting)
				{
					tutorialAutoSlot.CheckPlay();
				}

				currentStep = null;
			}

			if (UIDlgTutorial.instance)
			{
				UIDlgTutorial.instance.ClearObjects();
				UIDlgTutorial.instance.CloseDialog();
			}
		}

		/// <summary>
		/// Acts only on kills by the local character, and adds reward items to the same list the
		/// monster is dropping.
		/// </summary>
		void OnMonsterDropItems(MonsterController monster, Character killer, List<Item> items)
		{
			if (killer != D.selfCharacter)
				return;

			if (tutorialRewardDropItem.isValid == true)
			{
				var item = ItemManager.instance.CreateInstance(tutorialRewardDropItem.templateGuid, Guid.NewGuid()) as Item;
				if (D.selfCharacter)
				{
					D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "Tutorial.RewardDrop", string.Empty, "Monster", monster.character.templateName)
						.AddLogValues(item, "Item");
				}

				item.itemCount = tutorialRewardDropItem.itemCount;
				item.SetupItem(true);
				items.Add(item);

				if (currentStep != null)
					currentStep.OnRewarded(item);

				tutorialRewardDropItem.templateGuid = Guid.Empty;
			}

			KillCountItem killCountItem;
			// The current kill count must match a table key exactly; for example, with keys 10 and
			// 50, a count of 11 adds nothing.
			if (!mKillCountItemDict.TryGetValue(killer.huntingStats.killCount, out killCountItem))
				return;

			for (int i = 0; i < killCountItem.rewardItem.Count; i++)
			{
				var itemReferer = killCountItem.rewardItem[i];
				if (!itemReferer.isValid)
					continue;

				var item = ItemManager.instance.CreateInstance(itemReferer.templateGuid, Guid.NewGuid()) as Item;
				if (D.selfCharacter)
				{
					D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "Tutorial.RewardKill", string.Empty)
						.AddLogValues(item, "Item")
						.AddLogValues(monster ? monster.character : null, "Monster");
				}

				item.itemCount = itemReferer.itemCount;
				item.SetupItem(true);
				items.Add(item);

				if (currentStep != null)
					currentStep.OnRewarded(item);
			}
		}

		public bool CheckOpenBarEditor()
		{
			return tutorialAutoSlot.CheckOpenBarEditor();
		}

		public bool CheckCloseBarEditor()
		{
			return tutorialAutoSlot.CheckCloseBarEditor();
		}

		/// <summary>
		/// Editor test action. It clears the step completion fields directly, zeroes the kill count
		/// and restarts setup so a tutorial can begin at once.
		/// </summary>
		public void ResetTutorial()
		{
			stepChastel._isComplete = false;
			stepHunting._isComplete = false;
			stepReturn._isComplete = false;
			stepBoss._isComplete = false;
			stepPKZone._isComplete = false;

			D.selfCharacter.huntingStats.killCount = 0;
			D.selfCharacter.huntingStats.MakeDirty();

			// 바로 튜토리얼이 시작되도록 한다
			StopAllCoroutines();
			StartCoroutine(ProcessSetup());
		}


		public void SetKillCount()
		{
			D.selfCharacter.huntingStats.killCount = killCount;
			D.selfCharacter.huntingStats.MakeDirty();
		}


		/// <summary>
		/// Plays the first step whose tutorialName equals testTutorial after clearing any current
		/// step; with no match, nothing happens.
		/// </summary>
		public void PlayTestTutorial()
		{
			foreach (var step in mTutorials)
			{
				if (step.tutorialName == testTutorial)
				{
					StopAllCoroutines();

					currentStep = null;
					step.isComplete = false;

					StartCoroutine(ProcessPlayTutorial(step));
					break;
				}
			}
		}

		/// <summary>
		/// Returns the live step list, which the KeySelection attribute on testTutorial names as
		/// its source.
		/// </summary>
		public IList GetTutorialSteps()
		{
			return mTutorials;
		}
	}
}
