// The town: the Unity scene "Town" (its scene logic, camera, ground and the town's main layout)
// and the game's town scene template, whose level is that Unity scene.
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Town
	{
		/// <summary>The Unity scene's name, as the build lists it.</summary>
		public const string Name = "Town";

		/// <summary>The game's town scene: its level is the Unity scene, its ground the walkable one there.</summary>
		public static TORRILIO.Scene NewTownTemplate()
		{
			TORRILIO.Scene town = Templates.Template<TORRILIO.Scene>("Town", Templates.TownId);
			town._templateName = "Town";
			town.sceneLevel = Name;
			town.sceneGroup = SceneGroup.Town;
			town.sceneOptions.isTown = true;
			town.sceneOptions.respawnScene = true;
			town.sceneOptions.itemIdentifiable = true;
			return town;
		}

		/// <summary>Makes the Unity scene's objects, as loading the scene file would.</summary>
		public static void Load()
		{
			Ground(40f, 15f);

			New<TownLogic>("TownLogic", logic => logic.defaultCharacter = Templates.HeroId);
			NewMainLayout();
		}

		/// <summary>
		/// The town's main layout: the self character's name, and the buttons of the jobs that
		/// start in the town.
		/// </summary>
		static void NewMainLayout()
		{
			New<UIMainLayout>("MainLayout", layout =>
			{
				layout.gameObject.AddComponent<RectTransform>();
				layout.gameObject.AddComponent<Canvas>();
				Bind(Text(layout.gameObject, "CharacterName"), DataProxy.instance, "selfCharacter.characterName");
				Button(layout.gameObject, "BtnRename", CharacterManager.instance, "ChangeCharacterName");
				SystemViews.AddToLayout(layout.gameObject);
				Shop.AddTownButtons(layout.gameObject);
				Hunting.AddSceneList(layout.gameObject);
				ItemDialogs.AddButtons(layout.gameObject);
				Social.AddTownButtons(layout.gameObject);
				Events.AddTownButtons(layout.gameObject);
				Mail.AddTownButtons(layout.gameObject);
				GoldRanks.AddTownButtons(layout.gameObject);
				Chat.AddTownChat(layout.gameObject);
				Tutorial.AddTownButtons(layout.gameObject);
			});
		}
	}
}
