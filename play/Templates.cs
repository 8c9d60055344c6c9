// The template managers and their templates, as the manager root prefab holds them: the player,
// the characters (the default character and its actor), the scenes. A template is a prefab with
// its template component; its id is fixed, as the editor keeps it, so that saved data find it
// again.
using NorneFen;
using NorneFen.GDK;
using NorneFen.Grid;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Templates
	{
		public const string PlayerId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0001";
		public const string HeroId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0101";
		public const string TownId = "6a1e0a2c-52a4-4a53-9d1e-1f0c6b2f0201";

		public static void AddTemplateManagers(GameObject root)
		{
			PlayerManager players = Add<PlayerManager>(root);
			TORRILIO.Player player = Template<TORRILIO.Player>("Player", PlayerId);
			players.templatePrefabs.Add(player);
			players.selfPlayerPrefab = player;
			players.defaultPlayerPrefab = player;

			TORRILIO.CharacterManager characters = Add<TORRILIO.CharacterManager>(root);
			characters.dialogInputCharacterName = Dialogs.Input;
			characters.characterNameDialogTitle = "Dialog/CharacterName/Title";
			characters.characterNameDialogContent = "Dialog/CharacterName/Content";
			characters.characterNameDialogCancel = "Button/Cancel";
			characters.templatePrefabs.Add(Characters.NewHero());
			characters.templatePrefabs.Add(ItemCatalogue.NewSmith());

			TORRILIO.SceneManager scenes = Add<TORRILIO.SceneManager>(root);
			scenes.defaultScene = TownId;
			scenes.templatePrefabs.Add(Town.NewTownTemplate());

			Items.AddTemplates(Add<TORRILIO.ItemManager>(root));
			Add<ItemDropManager>(root);
			Add<SkillManager>(root);
			Add<StructureManager>(root);
			Hunting.AddTemplates(root);
			PK.AddTemplates(root);
		}

		/// <summary>A template prefab, an asset of its own, with its fixed id.</summary>
		public static T Template<T>(string name, string id) where T : Component
		{
			T template = UnityPlayer.NewPrefab(name).AddComponent<T>();
			Set(template, "_templateId", id);
			return template;
		}
	}
}
