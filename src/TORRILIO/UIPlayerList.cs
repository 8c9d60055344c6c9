/*
 * Keeps a UI list of entries for the other players in the current scene and tracks one selected
 * entry for a detail view. Scene load, player spawn and player removal events all call
 * RefreshList. RefreshList compares the spawn manager's otherPlayers against the existing entries,
 * clones new entries from the hidden template and destroys entries for players who have left.
 * ShowDetail toggles the selection and pushes every selection-derived observable through
 * UpdateData. Awake sets the static instance and subscribes to the events; OnDestroy clears the
 * instance and unsubscribes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using UnityEngine.UI;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIPlayerList : DataContainer
	{
		public static UIPlayerList instance { get; private set; }
		[NonSerialized] public Scene scene;
		public UIPlayerInfo infoTemplate;

		/// <summary>
		/// The dictionary and the list hold the same entries, one for lookup by controller and one
		/// in creation order, so every add and remove must touch both.
		/// </summary>
		private Dictionary<PlayerController, UIPlayerInfo> mPlayerInfoDict = new Dictionary<PlayerController, UIPlayerInfo>();
		private List<UIPlayerInfo> mPlayerInfoList = new List<UIPlayerInfo>();
		/// <summary>
		/// Scratch set for RefreshList: it starts with every player that has an entry, and players
		/// still present are removed, which leaves only the stale ones.
		/// </summary>
		private List<PlayerController> mTempPlayers = new List<PlayerController>();

		//Dialog Info
		[DataObservable] public bool showDetail;
		[DataObservable] public UIPlayerInfo selectedPlayer;
		[DataObservable]
		public Character selectedCharacter
		{
			get
			{
				return selectedPlayer ? selectedPlayer.playerCharacter : null;
			}
		}

		[DataObservable]
		public PlayerController selectedPlayerController
		{
			get
			{
				return selectedCharacter ? selectedCharacter.playerController : null;
			}
		}

		[DataObservable]
		public string leftNextSpawn
		{
			get
			{
				if (!D.selfScene || !D.selfScene.spawnManager)
					return string.Empty;

				// The minutes are the truncated TotalMinutes and are not capped at 59, so 125
				// seconds gives "02:05" and 3725 seconds gives "62:05".
				TimeSpan spawnTimeSpan = TimeSpan.FromSeconds((double)D.selfScene.spawnManager.leftNextPlayerSpawn);
				return string.Format("{0:00}:{1:00}", (int)spawnTimeSpan.TotalMinutes, spawnTimeSpan.Seconds);
			}
		}

		public List<UIPlayerInfo> playerInfoList
		{
			get
			{
				return mPlayerInfoList;
			}
		}

		public static EventDelegates1<UIPlayerList> onChangeSelectedPlayer = new EventDelegates1<UIPlayerList>();

		protected virtual void Awake()
		{
			instance = this;

			NorneFen.GDK.SceneManager.onPostLoadScene.Add(this.OnLoadedScene);
            SceneSpawnManager.onPlayerSpawned.Add(this.OnSpawnedPlayer);
			SceneSpawnManager.onPlayerRemoved.Add(this.OnRemovedPlayer);

			// The template is hidden so it never shows as an entry itself; RefreshList activates
			// each clone.
			if (infoTemplate)
				infoTemplate.gameObject.SetActive(false);
		}

		protected virtual void Start()
		{
			// Covers a scene that was already loaded before Awake subscribed to onPostLoadScene.
			if (SceneManager.instance.loadedScene)
				OnLoadedScene(SceneManager.instance.loadedScene);
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
				instance = null;

			ClearList(true);

			NorneFen.GDK.SceneManager.onPostLoadScene.Remove(this.OnLoadedScene);
			SceneSpawnManager.onPlayerSpawned.Remove(this.OnSpawnedPlayer);
			SceneSpawnManager.onPlayerRemoved.Remove(this.OnRemovedPlayer);
		}

		protected virtual void Update()
		{
			// The spawn countdown is pushed every frame, and only in debug mode.
			if(AppManager.debugMode)
				this.UpdateData("leftNextSpawn", this.leftNextSpawn);
		}

		private void OnSpawnedPlayer(Scene scene, PlayerController player)
		{
			RefreshList();
		}

		private void OnRemovedPlayer(Scene scene, PlayerController player)
		{
			RefreshList();
		}

		public void ClearList(bool isDestroying)
		{
			for (int i = 0; i < mPlayerInfoList.Count; i++)
			{
				UIManager.Destroy(mPlayerInfoList[i].gameObject);
			}
		}

		public void RefreshList()
		{
			// Without a template, a scene or a spawn manager, the list is left as it is.
			if (!infoTemplate || !scene || !scene.spawnManager)
				return;

			mTempPlayers.Clear();

			for (int i = 0; i < mPlayerInfoList.Count; i++)
			{
				mTempPlayers.Add(mPlayerInfoList[i].playerCharacter.playerController);
			}
			for (int i = 0; i < scene.spawnManager.otherPlayers.Count; i++)
			{
				PlayerController player = scene.spawnManager.otherPlayers[i];
				UIPlayerInfo newInfo;
				// An existing entry marks the player as still present; an entry is kept even if
				// that player has stopped playing, because the isPlayingGame check only gates new
				// entries.
				if (mPlayerInfoDict.TryGetValue(player, out newInfo))
					mTempPlayers.Remove(player);
				else
				{
					if (!player.isPlayingGame)
						continue;

					newInfo = ObjectCacheManager.instance.InstantiateComponent<UIPlayerInfo>(infoTemplate, null, true);
					newInfo.gameObject.SetActive(true);
					newInfo.playerList = this;
					newInfo.playerCharacter = player.character;
					newInfo.isSelected = false;
					mPlayerInfoDict.Add(player, newInfo);
					mPlayerInfoList.Add(newInfo);
				}
			}

			for (int i = 0; i < mTempPlayers.Count; i++)
			{
				PlayerController invalidPlayer = mTempPlayers[i];
				// If the departing player is selected, calling ShowDetail with that same entry
				// toggles the selection off, so the detail view closes before the entry is
				// destroyed.
				if(selectedPlayer && selectedPlayer.playerCharacter == invalidPlayer.character)
				{
					ShowDetail(selectedPlayer);
				}

				// The dictionary entry is removed last because the two lines before it look the
				// entry up through it.
				UIManager.Destroy(mPlayerInfoDict[invalidPlayer].gameObject);
				mPlayerInfoList.Remove(mPlayerInfoDict[invalidPlayer]);
				mPlayerInfoDict.Remove(invalidPlayer);

			}
			mTempPlayers.Clear();
		}


		public void ShowDetail(UIPlayerInfo playerInfo)
		{
			// Picking the selected entry again deselects it; ShowDetail(null) with nothing
			// selected also lands here and only republishes the state.
			if (selectedPlayer == playerInfo)
			{
				if (selectedPlayer)
					selectedPlayer.isSelected = false;

				this.selectedPlayer = null;
			}
			else
			{
				if (this.selectedPlayer)
					this.selectedPlayer.isSelected = false;
				this.selectedPlayer = playerInfo;

				if (this.selectedPlayer)
					this.selectedPlayer.isSelected = true;

			}
			// Uses Unity's object-to-bool conversion, so this is true only while a live entry is
			// selected.
			showDetail = selectedPlayer;

			onChangeSelectedPlayer.Invoke(this);

			this.UpdateData("showDetail", showDetail);
			this.UpdateData("selectedPlayer", selectedPlayer);
			this.UpdateData("selectedCharacter", selectedCharacter);
			this.UpdateData("selectedPlayerController", selectedPlayerController);
		}

		[DataFunction]
		public void AttackPlayer()
		{
			if (!selectedPlayer)
				return;

			selectedPlayer.AttackPlayer();
		}

		[DataFunction]
		public void InspectPlayer()
		{
			if (!selectedCharacter)
				return;

			if (selectedCharacter.itemInventory)
			{
				if (!UIDlgItemInventory.instance)
					ManagerBase<DialogManager>.instance.OpenDialog<UIDlgItemInventory>(AppManager.debugMode ? "Inventory" : "HuntingBag", transform);
				UIDlgItemInventory.instance.character = selectedCharacter;
			}
		}

		[DataFunction]
		public void CloseDetail()
		{
			ShowDetail(null);
		}

		private void OnLoadedScene(NorneFen.GDK.Scene _scene)
		{
			// If the loaded scene is not this namespace's Scene, the cast yields null and
			// RefreshList returns early.
			this.scene = _scene as Scene;
			RefreshList();
		}
	}
}
