// The manager root prefab, as the first scene's launcher holds it: each manager on a child of
// its own, the game's own manager wherever the game derives one, each set as the code expects.
using NorneFen;
using NorneFen.GDK;
using NorneFen.Mail;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Managers
	{
		/// <summary>The manager root prefab: each manager on a child of its own.</summary>
		public static ManagerRoot NewManagerRoot()
		{
			GameObject root = UnityPlayer.NewPrefab("ManagerRoot");
			ManagerRoot managerRoot = root.AddComponent<ManagerRoot>();

			TORRILIO.AppManager app = Add<TORRILIO.AppManager>(root);
			app.restartSceneName = FirstScene.Name;
			Add<DataManager>(root);
			Add<DataStorageManager>(root);
			Add<PlatformManager>(root);
			// The countdowns' one format: whole units, its texts in the localization table.
			Add<TimerManager>(root).timeDisplayFormats.Add(new TimeDisplayFormat { formatName = "Default", timeFormat_Days = "Time/Days", timeFormat_Hours = "Time/Hours", timeFormat_Minutes = "Time/Minutes", timeFormat_Seconds = "Time/Seconds" });
			Localization.Add(root);
			Add<ObjectCacheManager>(root);
			ItemDialogs.AddTemplates(Add<UIManager>(root));
			Dialogs.AddDialogManager(root);
			Add<Navigation>(root);
			Add<TORRILIO.DataProxy>(root);
			Add<TORRILIO.SNSManager>(root);
			Add<TORRILIO.LoginManager>(root);

			TORRILIO.NetworkManager network = Add<TORRILIO.NetworkManager>(root);
			network.apis.Add(Add<ClientDummy>(network.gameObject));
			Set(network, "_clientType", "Dummy");
			network.networkAddress = ScriptableObject.CreateInstance<NetworkAddress>();
			network.networkAddress.addresses.Add(new NetworkAddress.Address { name = "Local", address = "127.0.0.1", port = 5055 });

			// The sign-in: the server's system check, the service status (the status file of
			// the language under ServiceStatus/ in the start's working directory), the asset
			// bundles, the server, and the login of the scene that the server's choice loads.
			AuthProcessManager auth = Add<AuthProcessManager>(root);
			AddStep(auth, Add<AuthProcess_SystemCheck>(auth.gameObject));
			AddStep(auth, Add<AuthProcess_ServiceStatus>(auth.gameObject)).serviceStatusURL = "file://" + System.IO.Path.Combine(System.Environment.CurrentDirectory, "ServiceStatus") + "/";
			AddStep(auth, Add<AuthProcess_AssetBundle>(auth.gameObject));
			AddStep(auth, Add<AuthProcess_SelectServer>(auth.gameObject));
			AddStep(auth, Add<AuthProcess_LoginRef>(auth.gameObject));

			Add<TemplateNetworkManager>(root);
			Add<TORRILIO.OptionManager>(root);
			Add<TORRILIO.EventManager>(root);
			Add<TORRILIO.ConsoleManager>(root);
			Add<TORRILIO.FactorManager>(root);
			Add<TORRILIO.CombatHelper>(root);
			Add<TORRILIO.CurrencyManager>(root);
			ItemCatalogue.SetupOptions(Add<TORRILIO.ItemOptionManager>(root));
			Add<TORRILIO.AutoManager>(root);
			TORRILIO.GoldRankManager goldRank = Add<TORRILIO.GoldRankManager>(root);
			goldRank.goldRankHunting = GoldRank(goldRank, TORRILIO.GoldRankType.Hunting);
			goldRank.goldRankPK = GoldRank(goldRank, TORRILIO.GoldRankType.PK);
			goldRank.goldRankHuntingPK = GoldRank(goldRank, TORRILIO.GoldRankType.Hunting_PK);
			Add<TORRILIO.PKManager>(root);
			Add<TORRILIO.DungeonOfficeManager>(root);
			Add<TORRILIO.HotTimeManager>(root);
			TORRILIO.TutorialManager tutorial = Add<TORRILIO.TutorialManager>(root);
			tutorial.stepChastel.basicPotion = Items.Referer(Items.PotionId, 3);
			tutorial.stepChastel.leatherHelmet = Items.Referer(Items.HelmetId);
			Add<MailManager>(root).mailBoxPrefab = UnityPlayer.NewPrefab("MailBox").AddComponent<MailBox>();

			Templates.AddTemplateManagers(root);
			SystemViews.Add(root);
			Shop.AddManagers(root);
			Social.Add(root);
			Events.Add(root);
			Tutorial.Add(root);
			Mail.Add(root);
			Chat.Add(root);
			GoldRanks.Add(root);
			Downloads.Add(root);
			return managerRoot;
		}

		static TORRILIO.GoldRank GoldRank(TORRILIO.GoldRankManager manager, TORRILIO.GoldRankType type)
		{
			TORRILIO.GoldRank rank = Child(manager.gameObject, type.ToString()).AddComponent<TORRILIO.GoldRank>();
			rank.goldRankType = type;
			rank.startablePeriods = Child(rank.gameObject, "StartablePeriods").AddComponent<TimePeriods>();
			TORRILIO.TimePeriod_GoldRank week = Child(rank.startablePeriods.gameObject, "Week").AddComponent<TORRILIO.TimePeriod_GoldRank>();
			week.startDayOfWeek = System.DayOfWeek.Monday;
			week.durationHours = 24 * 7;
			Set(week, "_isLoop", true);
			rank.startablePeriods.timePeriodList.Add(week);
			return rank;
		}

		static T AddStep<T>(AuthProcessManager auth, T step) where T : MonoBehaviour
		{
			Set(step, "_isEnabled", true);
			auth.authProcessList.Add(new AuthProcessManager.Process { processComponent = step });
			return step;
		}
	}
}
