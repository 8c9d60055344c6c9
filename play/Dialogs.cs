// The dialog manager and the dialog prefabs it opens by name: each dialog is a layer of the UI of
// its own (a Canvas), with the texts and buttons that its jobs show and tap.
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Dialogs
	{
		public const string Common = "Common";
		public const string Waiting = "Waiting";
		public const string Loading = "Loading";
		public const string Quitting = "Quitting";
		public const string Input = "Input";
		public const string SelectServer = "SelectServer";

		public static DialogManager AddDialogManager(GameObject root)
		{
			DialogManager manager = Add<DialogManager>(root);
			manager.commonDialogType = Common;
			manager.waitingDialogType = Waiting;
			manager.loadingSceneDialogType = Loading;
			manager.quittingDialogType = Quitting;

			manager.dialogPrefabs.Add(NewCommon<UIDlgCommon>(Common));
			manager.dialogPrefabs.Add(NewText<DialogBase>(Waiting, "Waiting..."));
			manager.dialogPrefabs.Add(NewText<UIDlgLoading>(Loading, "Loading..."));
			manager.dialogPrefabs.Add(NewText<DialogBase>(Quitting, "Quitting..."));
			manager.dialogPrefabs.Add(NewInput());
			manager.dialogPrefabs.Add(NewSelectServer());
			HuntingDialogs.Add(manager);
			ItemDialogs.AddDialogs(manager);
			return manager;
		}

		/// <summary>A dialog that shows one fixed text.</summary>
		static T NewText<T>(string type, string text) where T : DialogBase
		{
			T dialog = Layer<T>(null, "Dlg" + type);
			dialog.dialogType = type;
			Text(dialog.gameObject, "Text", text);
			return dialog;
		}

		/// <summary>A common dialog: title, content, a close button and the label buttons it adds.</summary>
		public static T NewCommon<T>(string type) where T : DlgCommon
		{
			T dialog = Layer<T>(null, "Dlg" + type);
			dialog.dialogType = type;
			dialog.textTitle = Text(dialog.gameObject, "Title");
			dialog.textContent = Text(dialog.gameObject, "Content");
			dialog.objectClose = Button(dialog.gameObject, "BtnClose").gameObject;
			GameObject buttons = Child(dialog.gameObject, "Buttons");
			dialog.buttonTemplate = Child(buttons, "Button").AddComponent<DialogButton>();
			dialog.buttonTemplate.text = Text(dialog.buttonTemplate.gameObject, "Label");
			return dialog;
		}

		/// <summary>A toggle with its label, whose change calls the dialog's method, as a listener set in the inspector.</summary>
		static Toggle Toggle(GameObject parent, string name, string label, DialogBase dialog, string method)
		{
			Toggle toggle = Child(parent, name).AddComponent<Toggle>();
			Text(toggle.gameObject, "Label", label);
			toggle.onValueChanged.AddPersistentListener(dialog, method);
			return toggle;
		}

		static DlgInput NewInput()
		{
			DlgInput dialog = NewCommon<DlgInput>(Input);
			dialog.inputField = Child(dialog.gameObject, "InputField").AddComponent<InputField>();
			return dialog;
		}

		/// <summary>The server selection: the server list, and the new game and custom id options.</summary>
		static UIDlgSelectServer NewSelectServer()
		{
			UIDlgSelectServer dialog = NewCommon<UIDlgSelectServer>(SelectServer);
			dialog.uiServerList = Child(dialog.gameObject, "ServerList").AddComponent<UIServerList>();
			dialog.uiServerList.loadSceneOnClick = Town.Name;
			UIServerListItem item = List<UIServerListItem>(dialog.uiServerList, "Server");
			Button(item.gameObject, "BtnServer", item, "OnClickItem");
			Bind(Text(item.gameObject, "Name"), item, "serverName");
			dialog.toggleNewGame = Toggle(dialog.gameObject, "ToggleNewGame", "New game", dialog, "OnChangeNewGame");
			dialog.inputCustomId = Child(dialog.gameObject, "InputCustomId").AddComponent<InputField>();
			dialog.inputCustomId.onEndEdit.AddPersistentListener(dialog, "OnChangeCustomId");
			dialog.toggleSaveCustomId = Toggle(dialog.gameObject, "ToggleSaveCustomId", "Save custom id", dialog, "OnChangeCustomId");
			return dialog;
		}
	}
}
