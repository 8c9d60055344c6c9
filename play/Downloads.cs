// The scene behind a download: the asset bundle manager reads the bundles from a local directory
// (AssetBundles/<platform>/ under the start's working directory, where the build copies
// play/AssetBundles) with the sizes of its summary; the King's Castle, whose level comes from
// its bundle, has its entry in the town's scene list with the observer of its bundles; the dialog
// that shows a download on its way.
using System.IO;
using NorneFen;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class Downloads
	{
		public const string Directory = "AssetBundles";
		/// <summary>The King's Castle's bundles: its level, and its actors.</summary>
		public const string Prefix = "kingscastle";
		public const string LevelBundle = "kingscastle_level";
		public const string LoadingScene = "LoadingScene";

		static readonly string[,] sEnglish =
		{
			{ "Scene/KingsCastle", "King's Castle" },
			{ "Dialog/Download/Scene/Title", "Download" },
			{ "Dialog/Download/Scene/DownloadMessage", "This place needs a download of {0}." },
			{ "Dialog/Download/Scene/UpgradeMessage", "This place needs an update of {0}." },
			{ "Dialog/Download/Scene/Reward", "Reward for the download:" },
		};

		/// <summary>
		/// The asset bundle manager reads the local directory and initializes on its start; its
		/// summary holds the sizes of the bundles there, as the editor's summary of the built
		/// bundles does.
		/// </summary>
		public static void Add(GameObject root)
		{
			AssetBundleManager manager = root.GetComponentInChildren<AssetBundleManager>(true);
			manager.useLocalDirectory = true;
			manager.localSourceDirectory = "/" + Directory + "/";
			manager.initializeOnStart = true;
			manager.assetBundleSummary = manager.gameObject.AddComponent<AssetBundleSummary>();
			string platform = AssetBundleExtension.GetPlatformName();
			AssetBundleSummary.PlatformSummary sizes = manager.assetBundleSummary.GetSummary(platform, true);
			string built = Path.Combine(System.Environment.CurrentDirectory, Directory, platform);
			if (System.IO.Directory.Exists(built))
				foreach (string file in System.IO.Directory.GetFiles(built))
					sizes.assetBundles.Add(new AssetBundleSummary.Summary(Path.GetFileName(file), new FileInfo(file).Length));

			UIDlgLoadingScene loading = Dialogs.NewCommon<UIDlgLoadingScene>(LoadingScene);
			Bind(Text(loading.gameObject, "Progress"), loading, "assetObserver.loadingProgress");
			root.GetComponentInChildren<DialogManager>(true).dialogPrefabs.Add(loading);
			Localization.AddTexts(root, sEnglish);
		}

		/// <summary>The scene list's entry of the King's Castle: the observer of its bundles, and the button that downloads or portals.</summary>
		public static void AddSceneList(GameObject list)
		{
			UIScene castle = Child(list, "KingsCastle").AddComponent<UIScene>();
			Set(castle, "_scene", TORRILIO.SceneManager.instance.GetTemplate(new System.Guid(Hunting.CastleId)));
			castle.assetBundleObserver = castle.gameObject.AddComponent<AssetBundleObserver>();
			castle.assetBundleObserver.assetBundlePrefix = Prefix;
			Button(castle.gameObject, "BtnKingsCastle", castle, "PortalToSceneGroup");
		}
	}
}
