// The PK content: the Dark Temple's PK floor (a PK zone on the Unity scene "Hunting", where the
// server sends other players to hunt beside the character), the hunting layout's list of those
// players with the detail that attacks or inspects the one tapped and the PK button, the view of
// a listed player, and the dialogs that tell how a PK ended.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class PK
	{
		public const string FloorId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1380";
		public const string EventKill = "EventKill";
		public const string EventDeath = "EventDeath";
		/// <summary>The view of a listed player, as the UI manager instantiates it.</summary>
		public const string PlayerView = "Character.Player";

		static readonly string[,] sEnglish =
		{
			{ "Scene/Floor/3", "3F" },
			{ "Dialog/EventKill/Title", "You won the PK" },
			{ "Dialog/EventDeath/Title", "You lost the PK" },
		};

		/// <summary>The PK floor of the Dark Temple, the view of a listed player and the dialogs of a PK's end.</summary>
		public static void AddTemplates(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);
			TORRILIO.SceneManager scenes = root.GetComponentInChildren<TORRILIO.SceneManager>();
			TORRILIO.Scene floor = Hunting.Floor(scenes, "DarkTemple 3F", FloorId, 3);
			floor.sceneOptions.isPKScene = true;
			floor.spawnManager.otherPlayerCounts = new Vector2(2, 2);
			floor.spawnManager.otherPlayerLevels = Vector2.one;
			floor.pkTicketDrop = ((TORRILIO.Scene)Template(scenes, Hunting.Floor1Id)).pkTicketDrop;
			// Where the server's other players start: the middle of the ground.
			floor.defaultTeleportTarget = Child(floor.gameObject, "StartPoint").AddComponent<NorneFen.GDK.SOTeleportTarget>();
			floor.defaultTeleportTarget.targetBounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f));
			floor.defaultTeleportTarget.sceneToAdd = floor;
			floor.EditorSetupScene();

			root.GetComponentInChildren<UIManager>().uiTemplatePrefabs.Add(NewPlayerView());
			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewEventKill(EventKill));
			dialogs.dialogPrefabs.Add(NewEventKill(EventDeath));
		}

		/// <summary>A listed player: its name; a tap on it shows its detail.</summary>
		static TORRILIO.UICharacter NewPlayerView()
		{
			GameObject go = UnityPlayer.NewPrefab("PlayerView");
			go.AddComponent<RectTransform>();
			TORRILIO.UICharacter view = go.AddComponent<TORRILIO.UICharacter>();
			view.uiTemplateType = PlayerView;
			go.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(view, "OnClickTemplate");
			Bind(Text(go, "Name"), view, "character.characterName");
			return view;
		}

		/// <summary>The end of a PK: won or lost, and the items that changed hands.</summary>
		static UIDlgEventKill NewEventKill(string type)
		{
			UIDlgEventKill dialog = Dialogs.NewCommon<UIDlgEventKill>(type);
			Social.Localized(dialog.textTitle, "Dialog/" + type + "/Title");
			dialog.itemParent = Child(dialog.gameObject, "Items").transform;
			dialog.uiItemType = Events.RewardItemView;
			dialog.tweenItems = false;
			return dialog;
		}

		/// <summary>
		/// The hunting layout's list of the other players, each with its name, level, potions,
		/// gold, items and PK rate toward the character; the detail of the one tapped, which
		/// attacks or inspects it; and the PK button, which attacks the nearest one.
		/// </summary>
		public static void AddPlayerList(GameObject layout)
		{
			UIPlayerList list = Child(layout, "PlayerList").AddComponent<UIPlayerList>();
			UIPlayerInfo info = Layer<UIPlayerInfo>(list.gameObject, "PlayerInfo");
			info.uiTemplateType = PlayerView;
			foreach (string value in new[] { "level", "hpPotionCount", "goldCount", "itemCount", "playerController.pkRateToSelfPlayer" })
				Bind(Text(info.gameObject, value), info, value);
			list.infoTemplate = info;

			Bind(Text(list.gameObject, "Selected"), list, "selectedCharacter.characterName");
			foreach (string function in new[] { "AttackPlayer", "InspectPlayer", "CloseDetail" })
				Call(list.gameObject, "Btn" + function, list, string.Empty, function);
			Call(layout, "BtnPK", TORRILIO.DataProxy.instance, "selfController", "AttackPKTarget");
		}
	}
}
