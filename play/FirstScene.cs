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
		/// <summary>The scenes that the server selection loads for a new game and for a custom user id.</summary>
		public const string NewGame = "NewGame";
		public const string Restart = "Restart";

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
			UnityPlayer.AddScene(Town.Name, () =>
			{
				Town.Load();
				NewLoginStarter(LoginStarter.LoginType.Saved, LoginStarter.LoginType.Device);
			});
			UnityPlayer.AddScene(NewGame, () => NewEntry(LoginStarter.LoginType.NewUser));
			UnityPlayer.AddScene(Restart, () => NewEntry(LoginStarter.LoginType.TemporaryUserId));
			Demo.AddScenes();
			UnityPlayer.AddScene(Village.Name, Village.Load);
			UnityPlayer.AddScene(Hunting.Name, Hunting.Load);
			sManagerRoot = Managers.NewManagerRoot();
			if (first == Demo.IntroName)
				Demo.LoadIntro(sManagerRoot);
			else
				Build();
		}

		/// <summary>
		/// The login starter of a scene that the server selection loads (or the demo's intro):
		/// the sign-in's login step starts its orders once the scene is there.
		/// </summary>
		public static void NewLoginStarter(params LoginStarter.LoginType[] orders)
		{
			New<LoginStarter>("LoginStarter", starter =>
			{
				starter.autoLogin = false;
				starter.loginOrders = new System.Collections.Generic.List<LoginStarter.LoginType>(orders);
			});
		}

		/// <summary>The new game's and the custom id's scene: its login, and the logic that enters the character's scene once logged in.</summary>
		static void NewEntry(LoginStarter.LoginType order)
		{
			New<TORRILIO.SceneLogic>("SceneLogic", logic => logic.defaultCharacter = Templates.HeroId);
			NewLoginStarter(order);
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
