// Stand-in for Unity's UnityEngine.Application: the running player. Quit ends the frame loop;
// the paths point at folders of this machine; the log messages are raised as Unity does.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}

		/// <summary>This is a player, never the editor: the scripts always run in play mode.</summary>
		public static bool isPlaying { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

		public static bool isConsolePlatform { get { return false; } }

		public static RuntimePlatform platform { get { return UnityPlayer.platform; } }

		public static string version { get { return UnityPlayer.version; } }

		public static string productName { get { return UnityPlayer.productName; } }

		public static string companyName { get { return UnityPlayer.companyName; } }

		public static string identifier { get { return "com." + companyName + "." + productName; } }

		public static string unityVersion { get { return "2018.4"; } }

		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; }

		public static string persistentDataPath
		{
			get
			{
				string path = UnityPlayer.persistentDataPath;
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);

				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string temporaryCachePath
		{
			get { return Path.Combine(Path.GetTempPath(), companyName, productName); }
		}

		public static string dataPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Data"); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(dataPath, "StreamingAssets"); }
		}

		/// <summary>Levels are not streamed: a level is ready as soon as it is asked for.</summary>
		public static float GetStreamProgressForLevel(string levelName)
		{
			return 1f;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			UnityPlayer.RequestQuit();
		}
	}
}
