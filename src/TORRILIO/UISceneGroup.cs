/*
 * Builds the view for one scene group. For each non-group scene template in that group it spawns a
 * UIScene copy from a hidden template, tracks the lowest and highest floor scenes, and forwards
 * clicks on the copies through onClickScene. The list is rebuilt on Start, on reuse from the
 * object cache, and whenever sceneGroup changes. Destroy and return to cache tear it down.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
public class UISceneGroup : DataContainer
{
	public UIScene uiSceneTemplate;

	[SerializeField]
	SceneGroup _sceneGroup;

	Scene mMinFloorScene;

	Scene mMaxFloorScene;

	public EventDelegates1<UISceneGroup> onClick = new EventDelegates1<UISceneGroup>();

	public EventDelegates1<UIScene> onClickScene = new EventDelegates1<UIScene>();

	/// <summary>
	/// Spawned copies owned by this group. ClearScenes unsubscribes and destroys them, and
	/// RefreshScenes calls it before every rebuild.
	/// </summary>
	List<UIScene> mUiSceneList = new List<UIScene>();

	[DataObservable]
	public SceneGroup sceneGroup
	{
		get
		{
			return this._sceneGroup;
		}
		set
		{
			if (this.CheckUpdateData("sceneGroup", ref this._sceneGroup, value)) {

				RefreshScenes();

				this.UpdateData();
			}
		}
	}

	[DataObservable]
	public Scene minFloorScene
	{
		get
		{
			return this.mMinFloorScene;
		}
		set
		{
			this.CheckUpdateData("minFloorScene", ref this.mMinFloorScene, value);
		}
	}

	[DataObservable]
	public Scene maxFloorScene
	{
		get
		{
			return this.mMaxFloorScene;
		}
		set
		{
			this.CheckUpdateData("maxFloorScene", ref this.mMaxFloorScene, value);
		}
	}

	[DataObservable]
	public bool isSelfSceneGroup
	{
		get
		{
			return D.selfCharacter && D.selfActor.scene && D.selfActor.scene.sceneGroup == this.sceneGroup;
		}
	}

	[DataObservable]
	public bool isGoldRankScene
	{
		get
		{
			return GoldRankManager.instance && GoldRankManager.instance.IsGoldRankSceneGroup(this.sceneGroup);
		}
	}


	/// <summary>
	/// Hides the template so only spawned copies show; each copy is activated explicitly in
	/// RefreshScenes.
	/// </summary>
	protected virtual void Awake ()
	{
		if (this.uiSceneTemplate) {

			this.uiSceneTemplate.gameObject.SetActive(false);
		}
	}

	protected virtual void Start ()
	{
		RefreshScenes();
	}

	protected virtual void OnDestroy ()
	{
		ClearScenes(true);
	}

	protected virtual void InstantiateFromCache ()
	{
		RefreshScenes();
	}

	protected virtual void OnReturnToCache ()
	{
		ClearScenes(false);
	}

	public void ClearScenes(bool isBeingDestroyed)
	{
		foreach (var uiScene in this.mUiSceneList) {

			if (uiScene) {

				uiScene.onClick.Remove(OnClickScene);

				UIManager.Destroy(uiScene.gameObject);
			}
		}

		this.mUiSceneList.Clear();
	}

	public void RefreshScenes()
	{
		ClearScenes(true);

		this.minFloorScene = null;

		this.maxFloorScene = null;

		// The foreach with an explicit Scene type casts every template prefab. Scene-group entries
		// and scenes from other groups are skipped.
		foreach (Scene scene in SceneManager.instance.templatePrefabs)
		{
			if (!scene || scene.sceneGroup != this.sceneGroup || scene.sceneOptions.isSceneGroup) continue;


			// Min and max start null and are replaced only on a strictly lower or higher floor, so
			// equal floors keep the first in list order; e.g. floors 2, 1, 1, 4 give the first
			// floor-1 scene and the floor-4 scene.
			if (!this.minFloorScene || this.minFloorScene.floorNumber > scene.floorNumber) {

				this.minFloorScene = scene;
			}

			if (!this.maxFloorScene || this.maxFloorScene.floorNumber < scene.floorNumber) {

				this.maxFloorScene = scene;
			}


			if (this.uiSceneTemplate) {

				var uiScene = ObjectCacheManager.instance.InstantiateComponent<UIScene>(this.uiSceneTemplate, null, true);

				uiScene.onClick.Add(OnClickScene);

				uiScene.gameObject.SetActive(true);

				uiScene.scene = scene;

				this.mUiSceneList.Add(uiScene);
			}
		}
	}

	public void OnClick ()
	{
		this.onClick.Invoke(this);
	}

	protected virtual void OnClickScene (UIScene uiScene)
	{
		this.onClickScene.Invoke(uiScene);
	}
}
}
