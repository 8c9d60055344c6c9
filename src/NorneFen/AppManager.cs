using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using UnityEngine;
using UnityEngine.SceneManagement;

using NorneFen.UI;
using NorneFen.Network;
using NorneFen.Util;

#if FACEBOOK
using Facebook.Unity;
#endif

namespace NorneFen
{
	public class AppManager : ManagerBase<AppManager>
	{
		public enum Status : int
		{
			Normal				= 0,
			PreparingQuit		= 10,
			Quitting			= 11,
			PreparingRestart	= 20,
			Restarting			= 21,
		}

		// Consts
		public const string APP_BUILDER_DIRECTORY	= "Assets/AppBuilders";
		public const string APP_BUILDER_NEW			= "NewAppBuilder.asset";

		public static string DEVICEID_KEY			= "DeviceId";

		// Events
		public static EventDelegates0				onChangeDebug		= new EventDelegates0();
		public static EventDelegates1<bool>			onChangeAppPause	= new EventDelegates1<bool>();
		public static EventDelegates2<Status, Status>	onChangeAppStatus	= new EventDelegates2<Status, Status>();

		// Static
		private static bool							mIsAppPaused		= false;

		private static string mDeviceId									= string.Empty;
		private static int mMainThreadId								= -1;
		public static bool isAppPaused		{ get { return mIsAppPaused;} set { if(mIsAppPaused == value) return; mIsAppPaused = value; onChangeAppPause.Invoke(value); } }

		// Debug
		public static bool debugMode		{ get { return ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.debug : true; } set { if(ManagerBase<AppManager>.instance) ManagerBase<AppManager>.instance.debug = value; } }
		public static bool IsPlaying		{ get { return ManagerBase<AppManager>.instance && ManagerBase<AppManager>.instance.appStatus == Status.Normal; } }
		public static bool isPreparingQuit	{ get { return ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.appStatus == Status.PreparingQuit : false; } }
		public static bool isQuitting		{ get { return ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.appStatus == Status.Quitting : false; } }
		public static bool IsPreparingRestart	{ get { return ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.appStatus == Status.PreparingRestart : false; } }
		public static bool isRestarting		{ get { return ManagerBase<AppManager>.instance ? ManagerBase<AppManager>.instance.appStatus == Status.Restarting : false; } }
		public static string deviceId		{ get { if(ManagerBase<AppManager>.instance && ManagerBase<AppManager>.instance.useUnityDeviceUID) return SystemInfo.deviceUniqueIdentifier; if(string.IsNullOrEmpty(mDeviceId)) LoadAppInfo(); return mDeviceId; } set { mDeviceId = value; SaveAppInfo(); } }
		public static RuntimePlatform platform	{ get { return Application.platform; } }

		public string						appName = "<Enter Your Simple App Name>";

		private bool						mPrevDebug						= false;

		[DataObservable]
		public Status						appStatus						{ get { return mAppStatus; } set { Status prevStatus = appStatus; if(this.CheckUpdateData("appStatus", ref mAppStatus, value)) onChangeAppStatus.Invoke(prevStatus, appStatus); } }
		private Status						mAppStatus						= Status.Normal;

		// Variables
		[DataObservable]
		public override bool debug			{ get { return _debug; } set { if(this.CheckUpdateData("debug", ref _debug, value)) { mPrevDebug = value; onChangeDebug.Invoke(); } } }
		public bool	_debug												= true;

		public bool							useTestPlatform					= false;
		public RuntimePlatform				testPlatform					= RuntimePlatform.Android;

		public int							debugClickCount					= 10;
		public float						debugClickResetTime				= 5f;

		private int							mDebugClickCount				= 0;
		private float						mDebugClickTime					= 0f;

		public int							targetFrameRate					= -1;
		public int							sleepTimeout					= 0;
		public bool							neverSleep						= false;

		public bool							useUnityDeviceUID				= false;
		public bool							runInBackground					= false;
		public bool							restartAfterQuit				= false;

		[Localization]
		public string						restartMessage;
		public string						restartSceneName				= string.Empty;
		public bool							showLoadingOnRestart			= true;
		public float						restartFlushTimeout				= 5f;

		[EditorButton("Restart")]
		public bool							restart							= false;

		[EditorButton("ResetDeviceId")]
		public bool							resetDeviceId					= false;

		public AppBuilder					activeAppBuilder
		{
			get
			{
				if(!PlatformManager.instance)
					return null;

				var platformName = PlatformManager.instance.platformName;
				if(string.IsNullOrEmpty(platformName))
					return null;

				foreach(var appBuilder in appBuilderList)
				{
					if(appBuilder && Generic.EqualsOrdinal(appBuilder.platform, platformName))
						return appBuilder;
				}

				return null;
			}
		}

		public List<AppBuilder>				appBuilderList					= new List<AppBuilder>();
		public int							oldSleepTimeout					{ get; private set; }

		[DataObservable]
		public string						buildVersion
		{
			get
			{
				var appBuilder = this.activeAppBuilder;
				if(appBuilder != null)
					return Application.version + "-" + appBuilder.buildTimeLocal;

				return Application.version;
			}
		}

		[DataObservable]
		public string appVersion			{ get { return Application.version; } }

		private Dictionary<string, string> mSystemInformations = new Dictionary<string, string>();
		public Dictionary<string, string> systemInformations	{ get { return mSystemInformations; } }

		public static bool isMainThread
		{
			get
			{
				if (mMainThreadId == -1)
					return true;

				return Thread.CurrentThread.ManagedThreadId == mMainThreadId;
			}
		}
		
		public static void SetupMainThread()
		{
			mMainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		//-------------------------------------------------------------------------------------
		#region App info

		public static void LoadAppInfo()
		{
			if(PlayerPrefs.HasKey(DEVICEID_KEY))
			{
				mDeviceId = PlayerPrefs.GetString(DEVICEID_KEY);
				if(AppManager.debugMode)
					LogMon.Log("<color=00ffff>AppManager.LoadAppInfo() : DeviceId : " + mDeviceId + "</color>");
			}

			if(string.IsNullOrEmpty(mDeviceId))
			{
				mDeviceId = Guid.NewGuid().ToString();
				SaveAppInfo();
			}
		}

		public static void SaveAppInfo()
		{
			if(string.IsNullOrEmpty(mDeviceId))
			{
				mDeviceId = Guid.NewGuid().ToString();
			}

			PlayerPrefs.SetString(DEVICEID_KEY, mDeviceId);
			PlayerPrefs.Save();
			if(AppManager.debugMode)
				LogMon.Log("<color=00ffff>AppManager.SaveAppInfo() : DeviceId : " + mDeviceId + "</color>");
		}

		public void ResetDeviceId()
		{
			deviceId = string.Empty;
		}

		#endregion // App info
		//-------------------------------------------------------------------------------------

		protected virtual void Update()
		{
			if(this.mPrevDebug != this.debug)
			{
				this.mPrevDebug = this.debug;
				onChangeDebug.Invoke();
			}
		}

		public override void OnPostAwake()
		{
			mMainThreadId = Thread.CurrentThread.ManagedThreadId;

			LogMon.Log("AppManager.Awake() : APP VERSION (" + appVersion + "), BUILD VERSION (" + buildVersion + ")");
			
			#if !UNITY_EDITOR
			if(!Debug.isDebugBuild)
				this.debug						= false;
			#endif
			
			base.OnPostAwake();
			
			Application.runInBackground			= this.runInBackground;
			Application.targetFrameRate			= this.targetFrameRate;

			this.oldSleepTimeout				= Screen.sleepTimeout;
			this.ApplySleep();
			
			SetupSystemInformations();
			mPrevDebug							= debug;
		}

		public virtual void LogVersionInfo()
		{
			SystemLogRequest.Send2(Guid.Empty, NetworkSystemLogLevel.Information, "Version", string.Empty, "AppVersion", this.appVersion, "BuildVersion", this.buildVersion);
		}

		public void RollbackSleep()
		{
			Screen.sleepTimeout	= this.oldSleepTimeout;
		}

		public void ApplySleep()
		{
			if(this.neverSleep)
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			else
				Screen.sleepTimeout = this.sleepTimeout;
		}

		//-------------------------------------------------------------------------------------
		#region Debug

		[DataFunction]
		public void OnClickDebug()
		{
			// Global
			if(ManagerBase<AppManager>.instance != this)
			{
				ManagerBase<AppManager>.instance.OnClickDebug();
				return;
			}

			// Timeout
			if(this.mDebugClickTime + debugClickResetTime < Time.time)
				this.mDebugClickCount = 0;
			this.mDebugClickTime = Time.time;
			
			if(++this.mDebugClickCount >= debugClickCount)
			{
				this.mDebugClickCount = 0;

				this.debug = !this.debug;
				
				if(this.debug)
					ManagerBase<UIManager>.instance.AddPopupMessage("Application is debug mode.", -1f);
				else
					ManagerBase<UIManager>.instance.AddPopupMessage("Application is release mode.", -1f);
			}
		}

		#endregion // Debug
		//-------------------------------------------------------------------------------------

		//-------------------------------------------------------------------------------------
		#region Quit

		protected virtual void OnApplicationQuit()
		{
			this.appStatus = Status.Quitting;
		}

		protected virtual IEnumerator ProcessQuit(float flushTimeout, float minDelay = 0f)
		{
			if(AppManager.debugMode)
				LogMon.Log("AppManager.ProcessQuit() : flushTimeout (" + flushTimeout + ")");

			float startTime = Time.unscaledTime;
			
			// Flush Network Messages
			this.appStatus = Status.PreparingQuit;
			yield return NetworkDataContainerExtension.ProcessFlushNetworkData(flushTimeout, true);

			// Stop All Process
			yield return null;

			this.appStatus = Status.Quitting;

			// Clear Session
			NetworkManager.instance.DisconnectFromServer(false, 0f);

			// Quit
			float leftDelayTime = minDelay - (Time.unscaledTime - startTime);
			if(leftDelayTime > 0f)
				yield return new WaitForSeconds(leftDelayTime);

			LogMon.Log("<color=ffffff><b>######### QUIT APPLICATION ###########</b></color>");
			if(this.restartAfterQuit)
			{				
				// Clear last AccessToken from LoginManager
				if(LoginManager.instance.loginSelector)
					LoginManager.instance.loginSelector.SetSavedUserId(LoginManager.instance.selfUserId, string.Empty);
				else
					LoginManager.instance.SaveLoginInfo(LoginManager.instance.selfUserId);
				
				Restart();
			}
			else
			{
				Application.Quit();
			}
		}

		#endregion // Quit
		//-------------------------------------------------------------------------------------

		protected virtual void SetupSystemInformations()
		{
			AddSystemInfo("BuildTarget", "Android");
			AddSystemInfo("DeviceType", SystemInfo.deviceType.ToString());
			AddSystemInfo("OS", SystemInfo.operatingSystem);
			AddSystemInfo("DeviceModel", SystemInfo.deviceModel);
			AddSystemInfo("DeviceName", SystemInfo.deviceName);
			AddSystemInfo("DeviceId", SystemInfo.deviceUniqueIdentifier);
			AddSystemInfo("Processor", SystemInfo.processorType + "(" + SystemInfo.processorFrequency.ToString("N0") + ", " + SystemInfo.processorCount + ")");
			AddSystemInfo("SystemMemory", SystemInfo.systemMemorySize.ToString("N0"));
			AddSystemInfo("GraphicsMemory", SystemInfo.graphicsMemorySize.ToString("N0"));
		}

		public void ToggleDebug()
		{
			ManagerBase<AppManager>.instance.debug				= !ManagerBase<AppManager>.instance.debug;
		}

		public void TogglePause()
		{
			if(Time.timeScale == 0f)
				TimerManager.RemoveTimeScale("PauseApp");
			else
				TimerManager.SetTimeScale("PauseApp", 0f);
		}

		//-------------------------------------------------------------------------------------
		#region Restart

		public virtual void Restart()
		{
			StartCoroutine(ProcessRestart());
		}

		protected virtual IEnumerator ProcessRestart()
		{
			LogMon.Log("<color=ffffff><b>####### RESTART #######</b></color>");

			// Flush Network Messages
			this.appStatus = Status.PreparingRestart;
			yield return NetworkDataContainerExtension.ProcessFlushNetworkData(this.restartFlushTimeout, true);

			// Change Status
			this.appStatus = Status.Restarting;

			// Disconnect from Server
			if(NetworkManager.instance)
				NetworkManager.instance.DisconnectFromServer();

			// Show Loading
			if(DialogManager.instance && this.showLoadingOnRestart)
				DialogManager.instance.StartLoadingScene("Restart");

			if(DataProxy.instance)
			{
				DataProxy.instance.ClearLoadingLog();
				if(!string.IsNullOrEmpty(this.restartMessage))
					DataProxy.instance.AddLoadingLog(this.restartMessage, true, false);	// Update Time으로 인하여 Translate는 하지 않도록 함. 값이 변경되기때문...
			}

			// Close Session
			yield return ManagerRoot.instance.ProcessRestart_CloseSession();

			{
				var managerList = TemplateGlobalManager.allTemplateManagers;
				for(int i = 0; i < managerList.Length; i++)
				{
					var instanceManager = managerList[i].instanceManager;
					if(instanceManager == null)
						continue;

					instanceManager.ClearInstance();
				}
			}

			// Wait
			yield return null;
			yield return null;

			// Change Status
			this.appStatus = Status.Normal;
			
			// Load Restart Scene
			if(!string.IsNullOrEmpty(this.restartSceneName) && Navigation.instance)
				yield return Navigation.instance.LoadSceneAsync(this.restartSceneName);

			// End Loading
			if(DialogManager.instance && this.showLoadingOnRestart)
				DialogManager.instance.EndLoadingScene("Restart");

			// Restart
			yield return ManagerRoot.instance.ProcessRestart_OpenSession();
		}

		#endregion Restart
		//-------------------------------------------------------------------------------------

		public void Pause(float pauseTime)
		{
			StartCoroutine(ProcessPause(pauseTime));
		}

		private IEnumerator ProcessPause(float pauseTime)
		{
			isAppPaused		= true;

			yield return UnityUtil.WaitForSeconds(pauseTime, true);

			isAppPaused		= false;
		}

		public virtual void AddSystemInfo(string key, string value)
		{
			if(mSystemInformations.ContainsKey(key))
				mSystemInformations[key]		= value;
			else
				mSystemInformations.Add(key, value);
		}
	}
}
