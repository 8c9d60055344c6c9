/*
 * Represents one scene entry. It tracks whether the player's level lets its group be entered, the
 * group's minimum level, and whether a one-time download reward can be claimed. Start waits for
 * D.selfCharacter, then subscribes: level changes rerun RefreshSelectable and scene changes
 * recompute showReward. OnDestroy removes those subscriptions and the asset bundle one made in
 * Awake. PortalToSceneGroup handles a click in priority order: show download progress, offer the
 * download, grant the reward, and only then portal.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using NorneFen;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
public class UIScene : DataContainer
{
	public AssetBundleObserver assetBundleObserver;

	public Selectable selectable;

	[SerializeField]
	Scene _scene;

	public EventDelegates1<UIScene> onClick = new EventDelegates1<UIScene>();

	bool mCanEnter;

	bool mShowReward;

	int mMinLevel;

	/// <summary>
	/// Keeps the actor that Start subscribed to, so OnDestroy unsubscribes from that same actor.
	/// </summary>
	Actor mAddedActor;

	[DataObservable]
	public Scene scene
	{
		get
		{
			return this._scene;
		}
		set
		{
			// Equal assignments are ignored, so UpdateData runs only on a real change.
			if (this._scene == value) return;

			this._scene = value;

			this.UpdateData();
		}
	}

	[DataObservable]
	public bool isSelfScene
	{
		get
		{
			return D.selfCharacter && this.scene && D.selfActor.sceneId == this.scene.templateId;
		}
	}

	[DataObservable]
	public bool canEnter
	{
		get
		{
			return this.mCanEnter;
		}
		set
		{
			this.CheckUpdateData("canEnter", ref this.mCanEnter, value);
		}
	}

	[DataObservable]
	public bool showReward
	{
		get
		{
			return this.mShowReward;
		}
		set
		{
			this.CheckUpdateData("showReward", ref this.mShowReward, value);
		}
	}

	[DataObservable]
	public int minLevel
	{
		get
		{
			return this.mMinLevel;
		}
		set
		{
			this.CheckUpdateData("minLevel", ref this.mMinLevel, value);
		}
	}



	protected virtual void Awake ()
	{
		if (!this.selectable) {

			this.selectable = GetComponent<Selectable>();
		}

		if (this.assetBundleObserver) {

			this.assetBundleObserver.onChangeNeedDownload.Add(OnChangeNeedDownload);
		}
	}

	/// <summary>
	/// Polls each frame until D.selfCharacter exists, since the subscriptions need its actor and
	/// level container.
	/// </summary>
	protected virtual IEnumerator Start ()
	{
		while (!D.selfCharacter) { yield return null; }

		this.mAddedActor = D.selfCharacter.actor;

		this.mAddedActor.onChangeScene.Add(OnChangeScene);

		D.selfCharacter.levelContainer.onChangeLevel.Add(OnChangeLevel);

		RefreshSelectable();
	}

	protected virtual void OnDestroy ()
	{
		if (this.mAddedActor) {

			this.mAddedActor.onChangeScene.Remove(OnChangeScene);
		}

		if (D.selfCharacter) {

			D.selfCharacter.levelContainer.onChangeLevel.Remove(OnChangeLevel);
		}

		if (this.assetBundleObserver) {

			this.assetBundleObserver.onChangeNeedDownload.Remove(OnChangeNeedDownload);
		}
	}

	protected virtual void Update ()
	{
		if (!this.mAddedActor) Start();
	}

	void OnChangeLevel (LevelContainer levelContainer, int oldLevel)
	{
		RefreshSelectable();
	}

	/// <summary>
	/// Reward shows only when the bundle needs no download, the scene has a valid download reward,
	/// and the character has not claimed it. A missing scene, observer or character gives false.
	/// </summary>
	void OnChangeScene (ISceneObject sceneObject, NorneFen.GDK.Scene _scene)
	{
		this.showReward = this.scene && this.assetBundleObserver && D.selfCharacter &&
			!this.assetBundleObserver.needDownload && this.scene.downloadReward.isValid &&
			!D.selfCharacter.sceneData.IsDownloaded(this.scene);

		this.UpdateData();
	}

	void OnChangeNeedDownload (AssetBundleObserver observer)
	{
		this.showReward = this.scene && this.assetBundleObserver && D.selfCharacter &&
			!this.assetBundleObserver.needDownload && this.scene.downloadReward.isValid &&
			!D.selfCharacter.sceneData.IsDownloaded(this.scene);
	}

	/// <summary>
	/// Returns early without a scene, keeping the old values. The group is enterable when any
	/// template scene in the same group meets its level requirement. E.g. if floor 1 needs level 10
	/// and floor 5 needs 40, a level 15 player can enter. Without a character nothing is enterable.
	/// </summary>
	public void RefreshSelectable()
	{
		if (!this.scene) return;

		bool isSatisfied = false;

		if (!D.selfCharacter) {

			isSatisfied = false;
		}
		else {

			for (int i = 0; i < SceneManager.instance.templatePrefabs.Count; i++) {

				Scene _scene = (SceneManager.instance.templatePrefabs[i] as Scene);

				if (!_scene) continue;

				if (_scene.sceneGroup != this.scene.sceneGroup) continue;

				if (_scene.portalRequirements.isSatisfiedLevel) {

					isSatisfied = true;

					break;
				}
			}
		}

		this.canEnter = isSatisfied;

		if (this.selectable) {

			this.selectable.interactable = isSatisfied;
		}

		this.minLevel = SceneManager.instance.GetSceneGroupMinLevel(this.scene.sceneGroup);

		this.showReward = this.scene && this.assetBundleObserver && D.selfCharacter &&
			!this.assetBundleObserver.needDownload && this.scene.downloadReward.isValid &&
			!D.selfCharacter.sceneData.IsDownloaded(this.scene);
	}

	public void PortalToSceneGroup ()
	{

		if (!D.selfCharacter) return;

		if (!this.scene) return;

		// Download states take precedence over portalling, and each of them returns before the
		// portal step.
		if (this.assetBundleObserver) {

			if (this.assetBundleObserver.isDownloading) {

				var uiLoadingDlg = DialogManager.instance.OpenDialog<UIDlgLoadingScene>("LoadingScene", this.transform);

				uiLoadingDlg.scene = this.scene;

				uiLoadingDlg.assetObserver = this.assetBundleObserver;

				return;
			}
			else if (this.assetBundleObserver.needDownload) {

				OpenDownloadDialog();

				return;
			}
			else if (this.showReward) {

				ReceiveRewardDownload();

				return;
			}
		}

		// Portals only when there is no current scene or the current scene belongs to a different
		// group.
		if (!D.selfScene || D.selfScene.sceneGroup != this.scene.sceneGroup) {

			D.selfController.PortalFromTown(this.scene.sceneGroup);
		}
	}

	/// <summary>
	/// Ignored while a download runs. With no claimable reward it shows the upgrade message;
	/// otherwise it attaches the reward currency and a reward line. Both messages embed the
	/// remaining download size.
	/// </summary>
	public void OpenDownloadDialog ()
	{
		if (this.assetBundleObserver.isDownloading) return;

		var dlg = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;

		dlg.title = "Dialog/Download/Scene/Title";

		if (!this.scene.downloadReward.isValid || D.selfCharacter.sceneData.IsDownloaded(this.scene)) {

			dlg.text = LocalizationManager.instance.Format("Dialog/Download/Scene/UpgradeMessage", this.assetBundleObserver.remainSizeReadable);
		}
		else {

			dlg.currency.CopyFrom(this.scene.downloadReward);

			dlg.text = LocalizationManager.instance.Format("Dialog/Download/Scene/DownloadMessage", this.assetBundleObserver.remainSizeReadable);

			dlg.text2 = "Dialog/Download/Scene/Reward";
		}

		dlg.AddLabelButton("Button/Cancel", true, null);

		// OnConfirmDownload closes the dialog itself before starting the download.
		dlg.AddLabelButton("Button/OK", false, OnConfirmDownload);
	}

	protected virtual void OnConfirmDownload (NorneFen.UI.DialogBase dlg, object arg)
	{
		dlg.CloseDialog();

		this.assetBundleObserver.DownloadAssetBundles();
	}

	/// <summary>
	/// Grants the reward at most once. It calls UIDlgRewardItem.Play, logs, calls Increase with 1,
	/// and then marks the scene downloaded, so later IsDownloaded checks block repeats and
	/// showReward becomes false.
	/// </summary>
	protected virtual void ReceiveRewardDownload ()
	{
		if (D.selfCharacter.sceneData.IsDownloaded(this.scene)) return;

		if (this.scene.downloadReward.isValid) {

			UIDlgRewardItem.Play(this.scene.downloadReward.currencyItem,
				this.scene.downloadReward.scaledCurrencyCount, "RewardItem");

			D.selfCharacter.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Information,
				"Scene.DownloadReward").AddLogValues(this.scene, "Scene");

			this.scene.downloadReward.Increase(1, "Scene.DownloadReward", string.Empty,
				"Scene", this.scene.debugInfo);

			D.selfCharacter.sceneData.SetDownloaded(this.scene, true);

			this.showReward = this.scene && this.assetBundleObserver && !this.assetBundleObserver.needDownload && D.selfCharacter &&
				!D.selfCharacter.sceneData.IsDownloaded(this.scene);
		}
	}

	public void OnClick ()
	{
		this.onClick.Invoke(this);
	}
}
}
