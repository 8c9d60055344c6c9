// The first scene, as the game's scene file would hold it: the manager launcher with the manager
// root prefab and the scene's own objects, the sign-in's starter and the login logic. Unity's
// player loads these from the scene; here the start makes them in code, and registers the
// builders of the other scenes with the player. Tests load the same scenes.
using NorneFen;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class FirstScene
	{
		/// <summary>The scene's name, as the build lists it.</summary>
		public const string Name = "Main";

		static ManagerRoot sManagerRoot;

		/// <summary>
		/// Registers the scenes with the player and makes the first scene's objects: this one's,
		/// or the demo build's intro (Demo.IntroName). The launcher puts the manager root in play
		/// as it wakes.
		/// </summary>
		public static void Load(string first = Name)
		{
			UnityPlayer.firstSceneName = first;
			UnityPlayer.productName = "TORRILIO";
			UnityPlayer.AddScene(Name, Build);
			UnityPlayer.AddScene(Town.Name, Town.Load);
			Demo.AddScenes();
			UnityPlayer.AddScene(Village.Name, Village.Load);
			UnityPlayer.AddScene(Hunting.Name, Hunting.Load);
			sManagerRoot = Managers.NewManagerRoot();
			if (first == Demo.IntroName)
				Demo.LoadIntro(sManagerRoot);
			else
				Build();
		}

		static void Build()
		{
			New<ManagerLauncher>("ManagerLauncher", launcher => launcher.managerPrefab = sManagerRoot);
			New<AuthStarter>("AuthStarter");
			New<LoginLogic>("LoginLogic", login =>
			{
				login.dialogSelectServer = Dialogs.SelectServer;
				login.townScene = Town.Name;
			});
		}
	}
}
