/*
 * Drives a scene-selection dialog. It filters which scenes appear in the inherited template list,
 * preselects one once the list is built, and puts the confirmed choice through requirement and
 * drop-rate-penalty checks. A caller runs ProcessSelectScene as a coroutine. That coroutine waits
 * for selectedDone, which SelectScene sets, then runs ProcessRequirements and ProcessPenalty;
 * either step can clear selectedDone to send the loop back to waiting. Selection changes flow
 * through OnSelectedTemplate into sceneItems and RefreshBonusRewards, which also reruns when
 * character scene data changes. The static instance points at this dialog from Awake until
 * OnCloseDialog, and Update refreshes the doll tower timer text about every half second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
public class UIDlgSelectScene : NorneFen.GDK.UIDlgSelectScene
{
	[NonSerialized]
	[DataObservable]
	public string sceneGroupName = string.Empty;

	/// <summary>
	/// Groups whose scenes IsInList admits; an empty set admits every group. Start also scans it to
	/// pick groupScene and to detect the three doll tower groups.
	/// </summary>
	public HashSet<SceneGroup> sceneGroups = new HashSet<SceneGroup>();

	public UISceneInfoItems sceneItems;

	private bool mAutoPlayableScenes;

	[DataObservable]
	public Scene groupScene;

	[DataObservable]
	public bool hasDollTower;

	[DataObservable]
	public string dollTowerTime = string.Empty;

	/// <summary>
	/// Format passed to TimerManager.ToString whenever Update rebuilds dollTowerTime.
	/// </summary>
	[TimeDisplayFormat]
	public string timerDisplayFormat;



	[DataObservable]
	public float monsterTicketRate;

	[DataObservable]
	public string displayMonsterTicket;

	[DataObservable]
	public float pkTicketRate;

	[DataObservable]
	public string displayPkTicket;

	private bool mFoldedDescription;

	private bool mInitialized;

	/// <summary>
	/// Unscaled seconds since the last timer refresh; reset to zero each time it passes 0.5.
	/// </summary>
	private float mUpdatedTimerTime;

	/// <summary>
	/// Scratch list reused by CheckSelection. It is cleared before each search and again at the
	/// end, so it holds no items between calls.
	/// </summary>
	private List<UITemplateListItem> mPortalScenes = new List<UITemplateListItem>();

	/// <summary>
	/// Awake sets this. OnCloseDialog clears it only if it still points at this dialog, so an older
	/// dialog closing does not wipe a newer one's registration.
	/// </summary>
	public static UIDlgSelectScene instance
	{
		get;
		private set;
	}

	[DataObservable]
	public bool autoPlayableScenes
	{
		get
		{
			return this.mAutoPlayableScenes;
		}
		set
		{
			this.CheckUpdateData("autoPlayableScenes", ref this.mAutoPlayableScenes, value);

			// Besides the change notification, the flag is mirrored into the static
			// PortalRequirements.isAutoPlay; Awake copies the initial value there as well.
			PortalRequirements.isAutoPlay = value;
		}
	}

	/// <summary>
	/// True once the collected count reaches the reward count; e.g. 3 collected of 3 gives a rate
	/// of 1.0.
	/// </summary>
	[DataObservable]
	public bool canReceiveMonsterTicket
	{
		get
		{
			return this.monsterTicketRate >= 1.0f;
		}
	}

	[DataObservable]
	public bool canReceivePKTicket
	{
		get
		{
			return this.pkTicketRate >= 1.0f;
		}
	}



	[DataObservable]
	public bool foldedDescription
	{
		get
		{
			return this.mFoldedDescription;
		}
		set
		{
			this.CheckUpdateData("foldedDescription", ref this.mFoldedDescription, value);
		}
	}



	/// <summary>
	/// Hides the base property to expose the TORRILIO Scene type. The getter yields null when the
	/// base selection is not of that type.
	/// </summary>
	[DataObservable]
	public new Scene selectedScene
	{
		get
		{
			return base.selectedScene as Scene;
		}
		set
		{
			base.selectedScene = value;
		}
	}

	/// <summary>
	/// Loops until closeCalled, idling one frame at a time while selectedDone is false. The checks
	/// signal rejection by clearing selectedDone, so the final test decides between finishing and
	/// waiting for another choice. Passing false for either flag skips that check.
	/// </summary>
	public IEnumerator ProcessSelectScene (bool checkRequirements, bool checkPenalty = true)
	{
		while (!closeCalled) {

			if (!selectedDone) {

				yield return null;

				continue;
			}

			if (checkRequirements) yield return ProcessRequirements();

			if (checkPenalty) yield return ProcessPenalty();

			if (selectedDone) break;
		}
	}

	/// <summary>
	/// Checks in a fixed order and stops at the first failure. An active PK calls CloseDialog, and
	/// no selection calls CancelSelect. A missing item offers a purchase and clears selectedDone so
	/// the player can pick again; any other unmet requirement calls CancelSelect. The item test
	/// precedes the general isSatisfied test so that case gets the purchase prompt.
	/// </summary>
	IEnumerator ProcessRequirements ()
	{
		if (D.selfController.isPKing) {

			CloseDialog();

			yield break;
		}

		Scene selectedScene = this.selectedScene;

		if (!selectedScene) {

			CancelSelect();

			yield break;
		}

		if (!selectedScene.portalRequirements.isSatisfiedItem) {

			ItemManager.instance.AskBuyNotEnoughItem(selectedScene.portalRequirements.requiredItem);

			selectedDone = false;

			yield break;
		}

		if (!selectedScene.portalRequirements.isSatisfied) {

			CancelSelect();

			yield break;
		}
	}

	IEnumerator ProcessPenalty ()
	{
		Scene scene = this.selectedScene;

		// ProcessRequirements may have cleared selectedDone, in which case no penalty prompt is
		// shown.
		if (!scene || !selectedDone) yield break;

		if (!scene.sceneOptions.allowDropRatePenalty) yield break;

		// The level gap passed is character dungeon level minus scene difficulty, e.g. 30 - 25 =
		// 5. Scenes whose options disallow the drop-rate penalty never ask.
		var scaler = SceneManager.instance.GetDropRateScaler(D.selfCharacter.dungeonLevel - scene.difficultyLevel);

		if (scaler != null && scaler.hasPenalty) {

			var penaltyDialog = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;

			// Only the OK callback sets this; Cancel has no callback, so it stays false.
			bool confirmPenalty = false;

			penaltyDialog.showTitle = false;
			penaltyDialog.text = scaler.ToStringPenalty();
			penaltyDialog.AddLabelButton("Button/Cancel", true, null);
			penaltyDialog.AddLabelButton("Button/OK", true,
				delegate (DialogBase dlg, object arg) {

				confirmPenalty = true;
			});

			while (penaltyDialog) yield return null;

			// The wait above ends once penaltyDialog evaluates false. Dismissing without OK leaves
			// confirmPenalty false and returns the player to selection.
			if (!confirmPenalty) {

				selectedDone = false;

				yield break;
			}
		}
	}



	/// <summary>
	/// Registers instance before base.Awake and subscribes to scene data changes; OnCloseDialog
	/// removes that subscription.
	/// </summary>
	protected override void Awake ()
	{
		instance = this;

		base.Awake();

		CharacterSceneData.onChangeSceneData.Add(OnChangeSceneData);

		PortalRequirements.isAutoPlay = autoPlayableScenes;
	}

	protected override void Start ()
	{
		// CompareSceneNormal orders by scene group, then by floor, both ascending. It is assigned
		// before base.Start runs.
		this.compareScene = CompareSceneNormal;

		base.Start();


		this.groupScene = null;

		this.hasDollTower = false;

		// groupScene comes from the first group, in HashSet enumeration order, that FindScene
		// resolves. That order is not insertion order, so with several groups the pick is not tied
		// to how they were added.
		foreach (var sceneGroup in this.sceneGroups) {

			if (!groupScene) {

				this.groupScene = SceneManager.instance.FindScene(sceneGroup);
			}

			if (sceneGroup == SceneGroup.DollTower_SinkRuins ||
				sceneGroup == SceneGroup.DollTower_DarkTemple ||
				sceneGroup == SceneGroup.DollTower_KingsCastle) {

				this.hasDollTower = true;
			}
		}

		// The fold state takes the stored option, then the option is set to true. The description
		// therefore starts unfolded only while the option is still false; every later open starts
		// folded.
		if (this.hasDollTower && OptionManager.instance) {

			this.foldedDescription = OptionManager.instance.hideDollTowerDescription;

			OptionManager.instance.hideDollTowerDescription = true;
		}


		// groupScene and hasDollTower are plain fields, so assigning them raises nothing; both are
		// pushed explicitly.
		this.UpdateData("groupScene", this.groupScene);

		this.UpdateData("hasDollTower", this.hasDollTower);
	}

	protected virtual void Update ()
	{
		// Runs once, on the first frame the list reports it is built, so CheckSelection sees
		// filled items. In auto-play mode the scroll view is moved to verticalNormalizedPosition
		// 0.
		if (!this.mInitialized && this.uiTemplateList.listInitialized) {

			this.mInitialized = true;

			CheckSelection();


			if (this.autoPlayableScenes && this.uiTemplateList.scrollRect) {

				this.uiTemplateList.scrollRect.verticalNormalizedPosition = 0f;
			}
		}


		// Uses unscaled time, so the timer keeps ticking when Time.timeScale is 0. Without
		// TimerManager the text is blank. A playing doll tower signal shows its remaining time;
		// otherwise the text shows dollTowerTimeOnBossKill, cut to whole seconds by the int cast.
		// If none applies, the previous text is kept.
		this.mUpdatedTimerTime += Time.unscaledDeltaTime;

		if (this.mUpdatedTimerTime > 0.5f) {

			this.mUpdatedTimerTime = 0f;

			if (!TimerManager.instance) {

				dollTowerTime = string.Empty;
			}
			else if (D.selfCharacter && D.selfCharacter.dollTowerTimerSignal != null &&
				D.selfCharacter.dollTowerTimerSignal.isPlaying) {

				dollTowerTime = TimerManager.instance.ToString(D.selfCharacter.dollTowerTimerSignal.signalTimer.remainTime, timerDisplayFormat);
			}
			else if (SceneManager.instance) {

				dollTowerTime = TimerManager.instance.ToString(new TimeSpan(0, 0, (int) SceneManager.instance.dollTowerTimeOnBossKill), timerDisplayFormat);
			}

			this.UpdateData("dollTowerTime", this.dollTowerTime);
		}
	}



	/// <summary>
	/// Marks the choice done when nothing is selected or the required item is held. Only a missing
	/// item blocks it here, by prompting a purchase; other requirements are left to
	/// ProcessRequirements.
	/// </summary>
	public override void SelectScene ()
	{
		var scene = this.uiTemplateList.selectedTemplate as Scene;

		if (!scene || scene.portalRequirements.isSatisfiedItem) {

			this.selectedDone = true;
		}
		else {

			ItemManager.instance.AskBuyNotEnoughItem(scene.portalRequirements.requiredItem);
		}
	}

	/// <summary>
	/// Skipped during tutorials. The first choice is the single entry whose template matches
	/// D.selfScene. Otherwise it looks among teleportable scenes: one is taken directly, several go
	/// to the nearest-level search, and none leaves the selection unchanged.
	/// </summary>
	public void CheckSelection ()
	{
		if (TutorialManager.instance.isPlayingTutorial) return;

		this.mPortalScenes.Clear();

		this.uiTemplateList.FindListItems<Scene>(delegate(Scene x) {

			return (x && x.templateId == D.selfScene.templateId);

		}, this.mPortalScenes);

		if (this.mPortalScenes.Count == 1) {

			this.uiTemplateList.selectedTemplate = this.mPortalScenes[0].template;
		}
		else {

			this.mPortalScenes.Clear();

			this.uiTemplateList.FindListItems<Scene>(delegate(Scene x) {

				return (x && x.canTeleportTo);

			}, this.mPortalScenes);

			if (this.mPortalScenes.Count == 1) {

				this.uiTemplateList.selectedTemplate = this.mPortalScenes[0].template;
			}
			else if (this.mPortalScenes.Count > 1) {

				Scene lastPlayedScene = (SceneManager.instance.GetTemplate(D.selfCharacter.lastDungeon) as Scene);

				// The reference level is the last dungeon's difficulty, falling back to the
				// character's dungeon level when that template is not found.
				int characterLevel = lastPlayedScene ? lastPlayedScene.difficultyLevel : D.selfCharacter.dungeonLevel;

				int minDiffPenalty = int.MaxValue;

				Scene nearestScene = null;

				for (int i = 0; i < this.mPortalScenes.Count; i++) {

					Scene scene = (this.mPortalScenes[i].template as Scene);

					if (!scene) continue;
				
					// Easier scenes cost 1 per level and harder ones 100 per level, so easier
					// scenes are strongly preferred. E.g. with reference 20, difficulty 18 costs 2
					// and difficulty 21 costs 100, so 18 wins. Ties keep the earlier entry because
					// the comparison is strict.
					int penalty = characterLevel - scene.difficultyLevel;

					if (penalty < 0) penalty = -penalty * 100;

					if (penalty < minDiffPenalty) {

						minDiffPenalty = penalty;
						
						nearestScene = scene;
					}
				}


				if (nearestScene) {

					this.uiTemplateList.selectedTemplate = nearestScene;
				}
			}
		}

		this.mPortalScenes.Clear();
	}



	protected override void OnCloseDialog ()
	{
		if (instance == this) {

			instance = null;
		}

		// Removes the handler Awake added, so a closed dialog stops refreshing rewards on scene
		// data changes.
		CharacterSceneData.onChangeSceneData.Remove(OnChangeSceneData);

		base.OnCloseDialog();

		if (!isDestroying) {

			this.sceneItems.scene = null;
		}
	}

	protected virtual void OnChangeSceneData (Guid sceneId, CharacterSceneData.SceneData sceneData)
	{
		RefreshBonusRewards();
	}

	/// <summary>
	/// Orders by sceneGroup enum value, then by floorNumber; e.g. floors 3 and 1 of one group
	/// return 2, which puts floor 1 first.
	/// </summary>
	int CompareSceneNormal (ITemplateBase _s1, ITemplateBase _s2)
	{
		var s1 = _s1 as Scene;
		var s2 = _s2 as Scene;

		if (s1.sceneGroup != s2.sceneGroup) {

			return (int) s1.sceneGroup - (int) s2.sceneGroup;
		}

		return s1.floorNumber - s2.floorNumber;
	}

	/// <summary>
	/// Same keys as CompareSceneNormal, in descending order.
	/// </summary>
	int CompareSceneAuto (ITemplateBase _s1, ITemplateBase _s2)
	{
		var s1 = _s1 as Scene;
		var s2 = _s2 as Scene;

		if (s1.sceneGroup != s2.sceneGroup) {

			return (int) s2.sceneGroup - (int) s1.sceneGroup;
		}

		return s2.floorNumber - s1.floorNumber;
	}

	/// <summary>
	/// Runs after the base check. In auto-play mode membership depends only on SceneManager's
	/// auto-play list. Otherwise scene-group entries are excluded, and a scene passes when
	/// sceneGroups is empty or contains its group. Each pass records that group's name, notifying
	/// only on change, so sceneGroupName ends up naming the last admitted scene's group.
	/// </summary>
	protected override bool IsInList (NorneFen.GDK.Scene _scene)
	{
		var scene = _scene as Scene;

		if (!base.IsInList(_scene)) return false;

		if (this.autoPlayableScenes) {

			return SceneManager.instance.IsInAutoPlayScenes(scene);
		}

		if (scene.sceneOptions.isSceneGroup) return false;

		if (this.sceneGroups.Count == 0 ||
			this.sceneGroups.Contains(scene.sceneGroup)) {

			if (this.sceneGroupName != scene.sceneGroup.ToString()) {

				this.sceneGroupName = scene.sceneGroup.ToString();

				this.UpdateData("sceneGroupName", this.sceneGroupName);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Pushes the new selection into sceneItems (null if it is not a TORRILIO Scene), logs some of
	/// its state, and recomputes ticket progress.
	/// </summary>
	protected override void OnSelectedTemplate (UITemplateList list)
	{
		base.OnSelectedTemplate(list);

		this.sceneItems.scene = list.selectedTemplate as Scene;

		if (this.sceneItems.scene) {

			NorneFen.LogMon.Log("<b>@!@!@!@!@!@!@!@!@!@!@!@!@!</b>" + this.sceneItems.scene.isPrevSceneBossPointFull + "/" + this.sceneItems.scene.portalRequirements + "/" + this.sceneItems.scene.isUnlocked, null);
		}

		RefreshBonusRewards();
	}

	/// <summary>
	/// Rate is collected divided by required, e.g. 2 of 5 gives 0.4 and the text "2/5". With no
	/// scene, both rates reset to 0 and both texts to empty. A required count of 0 makes the float
	/// division give infinity or NaN rather than throw.
	/// </summary>
	public void RefreshBonusRewards ()
	{
		var selectedScene = this.sceneItems.scene;

		var sceneData = D.selfCharacter.sceneData;

		if (!selectedScene) {

			this.monsterTicketRate = 0f;
			this.displayMonsterTicket = string.Empty;

			this.pkTicketRate = 0f;
			this.displayPkTicket = string.Empty;
		}
		else {

			this.monsterTicketRate = sceneData.GetMonsterTicket(selectedScene) / (float) selectedScene.rewardMonsterTickets;

			this.displayMonsterTicket = sceneData.GetMonsterTicket(selectedScene) +
				"/" + selectedScene.rewardMonsterTickets;

			this.pkTicketRate = sceneData.GetPkTicket(selectedScene) / (float) selectedScene.rewardPkTickets;

			this.displayPkTicket = sceneData.GetPkTicket(selectedScene) +
				"/" + selectedScene.rewardPkTickets;
		}

		this.UpdateData();
	}

	/// <summary>
	/// Does nothing without a selected scene or scene data; the scene object performs the claim.
	/// OnClickRewardPkTicket follows the same pattern.
	/// </summary>
	[DataFunction]
	public void OnClickRewardMonsterTicket ()
	{
		Scene scene = this.sceneItems.scene;

		TORRILIO.CharacterSceneData sceneData = D.selfCharacter.sceneData;

		if (!scene || sceneData == null) return;

		scene.RewardMonsterTicket();
	}

	[DataFunction]
	public void OnClickRewardPkTicket ()
	{
		Scene scene = this.sceneItems.scene;

		TORRILIO.CharacterSceneData sceneData = D.selfCharacter.sceneData;

		if (!scene || sceneData == null) return;

		scene.RewardPkTicket();
	}

	/// <summary>
	/// Falls back to D.selfScene when nothing is selected, or to null when D.selfCharacter is
	/// missing.
	/// </summary>
	[DataFunction]
	public void OnClickMonsterInfo ()
	{
		var dlg = DialogManager.instance.OpenDialog<UIDlgMonsterInfo>("MonsterInfo", this.transform);

		var scene = this.selectedScene ? this.selectedScene : (D.selfCharacter ? D.selfScene : null);

		dlg.scene = scene;
	}

	public void OnClickDescription ()
	{
		this.foldedDescription = ! this.foldedDescription;
	}
}
}
