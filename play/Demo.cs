// The demo build: its first scene, the intro (the manager launcher, the sign-in, its login and a
// button that starts the demo), and the Unity scene "Demo" with the demo's scene logic, its preset
// characters and the preset selection, and the game's demo scene template, whose level is that
// Unity scene.
// The demo's asset address points at a local directory.
using System.IO;
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Demo
	{
		public const string IntroName = "DemoIntro";
		public const string Name = "Demo";
		public const string SceneId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f1600";

		/// <summary>The demo's asset bundles: a directory of this machine.</summary>
		public static string AssetURL
		{
			get { return "file://" + Path.Combine(Application.streamingAssetsPath, "Demo") + "/"; }
		}

		public static void AddScenes()
		{
			UnityPlayer.AddScene(IntroName, LoadIntro);
			UnityPlayer.AddScene(Name, Load);
		}

		/// <summary>The demo's scene template, and the asset bundles' manager, which the demo points at its address.</summary>
		public static TORRILIO.Scene NewSceneTemplate(GameObject root)
		{
			Add<AssetBundleManager>(root);
			TORRILIO.Scene demo = Templates.Template<TORRILIO.Scene>(Name, SceneId);
			demo._templateName = Name;
			demo.sceneLevel = Name;
			demo.sceneOptions.isTown = true;
			return demo;
		}

		/// <summary>The intro: the launcher, the sign-in, and the start button.</summary>
		public static void LoadIntro(ManagerRoot root)
		{
			New<ManagerLauncher>("ManagerLauncher", launcher => launcher.managerPrefab = root);
			LoadIntro();
		}

		static void LoadIntro()
		{
			New<AuthStarter>("AuthStarter");
			FirstScene.NewLoginStarter(LoginStarter.LoginType.Saved, LoginStarter.LoginType.Device);
			New<RectTransform>(IntroName, intro =>
			{
				intro.gameObject.AddComponent<Canvas>();
				Text(intro.gameObject, "Title", "TORRILIO Demo");
				Child(intro.gameObject, "BtnStart").AddComponent<BtnLoadScene>().unityScene = Name;
			});
		}

		/// <summary>The demo scene: ground, the demo logic with its presets, and the preset selection.</summary>
		static void Load()
		{
			Ground(20f, 15f);

			DemoLogic logic = New<DemoLogic>("DemoLogic", demo =>
			{
				demo.defaultCharacter = Templates.HeroId;
				demo.sceneToLoad = SceneManager.instance.GetTemplate(new System.Guid(SceneId)) as TORRILIO.Scene;
				demo.demoAssetBundleURL = AssetURL;
				demo.demoPresetList.Add(Preset("Demo/Knight", 2, 5000, 100, Equip(Items.SwordId, 3), Equip(Items.HelmetId, 1)));
				demo.demoPresetList.Add(Preset("Demo/Rookie", 1, 100, 0));
				demo.demoPresetList[1].useDefaultItems = true;
				demo.demoPresetList.Add(AutoPlay.HunterPreset(Preset("Demo/Hunter", 2, 500, 0)));
			});

			New<RectTransform>("DemoLayout", layout =>
			{
				layout.gameObject.AddComponent<Canvas>();
				Bind(Text(layout.gameObject, "CharacterName"), TORRILIO.DataProxy.instance, "selfCharacter.characterName");
				Bind(Text(layout.gameObject, "Gold"), TORRILIO.DataProxy.instance, "selfCharacter.gold");
			});

			New<RectTransform>("DemoPresets", presets =>
			{
				presets.gameObject.AddComponent<Canvas>();
				ToggleGroup group = presets.gameObject.AddComponent<ToggleGroup>();
				Text desc = Text(presets.gameObject, "Description");
				UIDemoPreset first = null;
				for (int i = 0; i < logic.demoPresetList.Count; i++)
				{
					UIDemoPreset preset = Child(presets.gameObject, "Preset" + i).AddComponent<UIDemoPreset>();
					preset.presetIndex = i;
					preset.presetName = Text(preset.gameObject, "Name");
					preset.presetDesc = desc;
					preset.togglePreset = preset.gameObject.AddComponent<Toggle>();
					preset.togglePreset.group = group;
					preset.togglePreset.isOn = i == 0;
					preset.togglePreset.onValueChanged.AddPersistentListener(preset, "OnChangeSelection");
					first = first ? first : preset;
				}
				Button confirm = Button(presets.gameObject, "BtnConfirm", first, "ConfirmSelection");
				confirm.gameObject.AddComponent<BtnToggleObject>().gameObjects = new[] { presets.gameObject };
			});
		}

		static DemoPreset Preset(string name, int level, ulong gold, int cc, params EnchantedItemReferer[] equips)
		{
			DemoPreset preset = new DemoPreset();
			preset.characterTemplate = CharacterManager.instance.GetTemplate(new System.Guid(Templates.HeroId)) as TORRILIO.Character;
			preset.characterName = name;
			preset.description = name + "/Desc";
			preset.level = level;
			preset.gold = gold;
			preset.cc = cc;
			preset.equipItems.AddRange(equips);
			preset.masterDungeonFloor = -2;
			return preset;
		}

		static EnchantedItemReferer Equip(string id, int enchantLevel)
		{
			return new EnchantedItemReferer { templateId = id, itemCount = 1, enchantLevel = enchantLevel };
		}
	}
}
