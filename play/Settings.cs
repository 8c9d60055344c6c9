// The settings: the settings dialog with its tabs (game, graphic, info, etc.), each option a
// toggle bound two ways to the game's option manager, the graphic quality with its buttons, the
// framework's option list (Unity's quality level), the version, the debug clicks and the bug
// report.
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Settings
	{
		public const string Dialog = "Settings";

		/// <summary>
		/// The framework's option of Unity's quality levels, listed by the option manager, and the
		/// effects' manager, whose in-game particles the game effect option switches.
		/// </summary>
		public static void AddOptions(TORRILIO.OptionManager options)
		{
			Child(options.gameObject, "QualitySettings").AddComponent<Option_QualitySettings>();
			Add<NorneFen.FX.FXManager>(options.transform.parent.gameObject).fxSetTypes.Add(new NorneFen.FX.FXManager.FXSetType { fxSetTypeName = "InGame" });
		}

		/// <summary>The settings dialog; its controls show and change the options of the manager (prefab).</summary>
		public static UIDlgSettings NewDialog(TORRILIO.OptionManager options, TORRILIO.AppManager app)
		{
			UIDlgSettings dialog = Dialogs.NewCommon<UIDlgSettings>(Dialog);
			dialog.textTitle.text = "Settings";
			dialog.toggleTabs = Child(dialog.gameObject, "Tabs").AddComponent<ToggleTabs>();

			GameObject game = Tab(dialog, "Game");
			Option(game, "Vibration", options, "vibration");
			Option(game, "PushAlarm", options, "pushAlarm");
			Option(game, "Console", options, "showConsole");

			GameObject graphic = Tab(dialog, "Graphic");
			Bind(Text(graphic, "Quality"), options, "qualityValue");
			Button(graphic, "BtnQualityDown", dialog, "OnGraphicQualityDecrease");
			Button(graphic, "BtnQualityUp", dialog, "OnGraphicQualityIncrease");
			Option(graphic, "SavePower", options, "savePower");
			Option(graphic, "GameEffect", options, "showGameEffect");
			AddOptionList(graphic);

			GameObject info = Tab(dialog, "Info");
			Bind(Text(info, "Version"), app, "appVersion");
			Button(info, "BtnDebug", app, "OnClickDebug");
			BtnOpenDialog admin = Child(info, "BtnAdmin").AddComponent<BtnOpenDialog>();
			admin.dialogType = Admin.Dialog;
			admin.gameObject.AddComponent<DebugToggler>().showFlag = DebugToggler.ShowFlag.DebugMode;

			GameObject etc = Tab(dialog, "Etc");
			Button(etc, "BtnBugReport", app, "PlayBugReport");
			return dialog;
		}

		/// <summary>A tab: its toggle and its panel, in the order of SettingCategory.</summary>
		static GameObject Tab(UIDlgSettings dialog, string name)
		{
			ToggleTabs.Tab tab = new ToggleTabs.Tab();
			tab.toggle = Child(dialog.toggleTabs.gameObject, "Tab" + name).AddComponent<Toggle>();
			GameObject panel = Child(dialog.gameObject, name);
			tab.panelList.Add(panel);
			dialog.toggleTabs.tabList.Add(tab);
			return panel;
		}

		/// <summary>A toggle that shows the option and sets it, and the option's value beside it.</summary>
		static void Option(GameObject panel, string name, DataContainer options, string dataName)
		{
			Toggle toggle = Child(panel, name).AddComponent<Toggle>();
			DataDisplayer displayer = toggle.gameObject.AddComponent<DataDisplayer>();
			displayer.uiToggle = toggle;
			displayer.dataContainer = options;
			displayer.dataName = dataName;
			toggle.onValueChanged.AddPersistentListener(displayer, "OnToggleValue");
			Bind(Text(toggle.gameObject, "Value"), options, dataName);
		}

		/// <summary>The framework's option list: a row for each option, its name and value.</summary>
		static void AddOptionList(GameObject panel)
		{
			UIOptions list = Child(panel, "Options").AddComponent<UIOptions>();
			Button(panel, "BtnOptions", list, "ToggleOptions");
			list.optionTemplate = Child(list.gameObject, "Option").AddComponent<UIOption>();
			Bind(Text(list.optionTemplate.gameObject, "Name"), list.optionTemplate, "option.optionName");
			Bind(Text(list.optionTemplate.gameObject, "Value"), list.optionTemplate, "option.optionValue");
		}
	}
}
