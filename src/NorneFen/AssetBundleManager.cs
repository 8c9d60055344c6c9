/*
 * Registers, sizes and loads Unity asset bundles for the current platform, keyed by lower-cased
 * name. Initialization first loads the platform bundle, whose manifest later drives variant
 * selection. _LoadedAssetBundle then either marks the manager initialized or retries. Only after
 * that do LoadAssetBundle and the LoadAsset methods request bundles. Each bundle lives both in
 * mAssetBundleDict for lookup and in mAssetBundleList for ordered traversal, counting and admin
 * drawing. Bundle sizes come from an AssetBundleSummary and from SetAssetBundleSizes, with the
 * latter winning, and the download base is worked out on each read from a custom, debug or default
 * URL plus the platform folder.
 */
using System.Collections.Generic;

using System.Net;
using System.Net.Sockets;

using System.Linq;

namespace NorneFen
{
    public class AssetBundleManager : ManagerBase<AssetBundleManager>
    {
        /// <summary>
        /// Static, so it is raised for bundles created by any manager; AssetBundleRef instances
        /// listen here to pick up bundles registered after they were built.
        /// </summary>
        public static EventDelegates1<AssetBundleInfo> onAddAssetBundle = new EventDelegates1<AssetBundleInfo>();

        public bool isInitialized { get; private set; }
        public bool isInitializing { get; private set; }

        public AssetBundleSummary assetBundleSummary;

        public bool logLoadAsset = false;

        public bool initializeOnStart = false;
        public bool useLocalDirectory = false;
        /// <summary>
        /// Appended to the streaming-assets or working-directory path by Start when
        /// useLocalDirectory is set.
        /// </summary>
        public string localSourceDirectory = @"/AssetBundles/Windows/";
        /// <summary>
        /// customDownloadURL wins over the debug URL, which is used only in debug mode and when
        /// non-empty; otherwise _downloadURL is used. The platform folder and a slash are always
        /// appended, so a base "bundles/" on a platform named P yields "bundles/P/".
        /// </summary>
        public virtual string downloadURL
        {
            get
            {
                string url = _downloadURL;

                if (!string.IsNullOrEmpty(customDownloadURL))
                {
                    url = customDownloadURL;
                }
                else if (AppManager.debugMode && !string.IsNullOrEmpty(_downloadURLDebug))
                {
                    url = _downloadURLDebug;
                }

                return url + AssetBundleExtension.GetPlatformName() + @"/";
            }
        }
        [UnityEngine.SerializeField]
        private string _downloadURL = string.Empty;
        [UnityEngine.SerializeField]
        private string _downloadURLDebug = string.Empty;
        public string customDownloadURL = string.Empty;
        public bool useCache = true;

        /// <summary>
        /// Both modes are fixed to false in this class.
        /// </summary>
        public static bool isLocalServerMode { get { return false; } }
        public static bool isSimulationMode { get { return false; } }

        public bool autoRetryOnFailed = true;

        /// <summary>
        /// Set by InitializePlatform; bundles created afterwards get this reference, and its
        /// manifest backs RemapVariantName.
        /// </summary>
        [System.NonSerialized]
        public AssetBundleInfo platformAssetBundle;
        public UnityEngine.AssetBundleManifest platformAssetBundleManifest { get { return platformAssetBundle ? platformAssetBundle.assetBundleManifest : null; } }

        /// <summary>
        /// Sizes from SetAssetBundleSizes, kept by name even for bundles not yet registered, so
        /// GetAssetBundle can apply them when it creates the bundle.
        /// </summary>
        private Dictionary<string, long> mAssetBundleSizeDict = new Dictionary<string, long>();

        /// <summary>
        /// The dict and the list hold the same bundles, because GetAssetBundle is the only place
        /// that adds one and it puts each new bundle in both.
        /// </summary>
        private Dictionary<string, AssetBundleInfo> mAssetBundleDict = new Dictionary<string, AssetBundleInfo>();
        private List<AssetBundleInfo> mAssetBundleList = new List<AssetBundleInfo>();

        /// <summary>
        /// Zero means no limit in needWaitingLoadAssetBundle.
        /// </summary>
        public int maxLoadingAssetBundleCount = 1;
        /// <summary>
        /// Delay passed to LoadAssetBundle when OnErrorLoadingAssetBundle retries a bundle.
        /// </summary>
        public float loadingAssetBundleRetryDelay = 3.0f;
        public int waitingAssetBundleCount
        {
            get
            {
                var count = 0;
                for (var i = 0; i < mAssetBundleList.Count; i++)
                {
                    if (mAssetBundleList[i].status == AssetBundleInfo.Status.Waiting) { count++; }
                }
                return count;
            }
        }
        public int loadingAssetBundleCount
        {
            get
            {
                var count = 0;

                for (var i = 0; i < mAssetBundleList.Count; i++)
                {
                    if (mAssetBundleList[i].status == AssetBundleInfo.Status.Loading) { count++; }
                }

                return count;
            }
        }
        public bool isLoadingOrWaiting
        {
            get
            {
                for (var i = 0; i < mAssetBundleList.Count; i++)
                {
                    if (mAssetBundleList[i].status == AssetBundleInfo.Status.Loading || mAssetBundleList[i].status == AssetBundleInfo.Status.Waiting) { return true; }
                }

                return false;
            }
        }
        /// <summary>
        /// Returns true as soon as the number of Loading bundles reaches the limit. With a limit of
        /// 2, two Loading bundles give true and one gives false. A limit of 0 never asks callers to
        /// wait.
        /// </summary>
        public bool needWaitingLoadAssetBundle
        {
            get
            {
                if (maxLoadingAssetBundleCount == 0) { return false; }

                int loadingCount = 0;
                for (int i = 0; i < mAssetBundleList.Count; i++)
                {
                    if (mAssetBundleList[i].status != AssetBundleInfo.Status.Loading) { continue; }

                    loadingCount++;
                    if (loadingCount >= maxLoadingAssetBundleCount) { return true; }
                }

                return false;
            }
        }

        [EditorButton("ClearCache", "", "", false, 0f, true, true)]
        public bool clearCache;

        [EditorButton("TestInitialize", "", "", false, 0f, true, true)]
        public bool testInitialize;

        /// <summary>
        /// Localization keys for the loading log; an empty key suppresses that message.
        /// </summary>
        [Localization] public string messageInitializing = "Message/AssetBundle/Initialize/Downloading";
        [Localization] public string messageInitializeOK = "Message/AssetBundle/Initialize/OK";
        [Localization] public string messageInitializeFailed = "Message/AssetBundle/Initialize/Failed";

        /// <summary>
        /// Ordered by preference: RemapVariantName picks the variant with the lowest index here.
        /// </summary>
        public string[] activeVariants = new string[0];

        /// <summary>
        /// The local directory is set before Initialize so customDownloadURL is in place before the
        /// platform bundle is requested. The isPlaying and state checks keep initialization from
        /// being started twice.
        /// </summary>
        protected virtual void Start()
        {
            if (this.useLocalDirectory)
            {
                this.SetSourceAssetBundleDirectory(this.localSourceDirectory);
            }

            if (this.initializeOnStart && UnityEngine.Application.isPlaying && !this.isInitialized && !this.isInitializing)
            {
                this.Initialize();
            }
        }

        private string GetStreamingAssetsPath()
        {
            if (UnityEngine.Application.isEditor)
            {
                return "file://" + System.Environment.CurrentDirectory.Replace("\\", "/");
            }
            else if (UnityEngine.Application.isMobilePlatform || UnityEngine.Application.isConsolePlatform)
            {
                return UnityEngine.Application.streamingAssetsPath;
            }

            return "file://" + System.Environment.CurrentDirectory.Replace("\\", "/");
        }

        public void SetSourceAssetBundleDirectory(string relativePath)
        {
            customDownloadURL = GetStreamingAssetsPath() + relativePath;
        }

        public void SetSourceAssetBundleURL(string absolutePath)
        {
            customDownloadURL = absolutePath + AssetBundleExtension.GetPlatformName() + @"/";
        }

        /// <summary>
        /// Looks up a bundle by name, lower-cased unless tolower is false, and returns null when it
        /// is missing and add is false. With add, it creates a child GameObject carrying the
        /// AssetBundleInfo, links it to the platform bundle, sets its size and registers it in both
        /// collections. onAddAssetBundle is raised last, so listeners see a fully set-up bundle.
        /// </summary>
        public AssetBundleInfo GetAssetBundle(string assetBundleName, bool add = false, bool tolower = true)
        {
            if (tolower) { assetBundleName = assetBundleName.ToLower(); }

            AssetBundleInfo findBundle = null;
            if (!mAssetBundleDict.TryGetValue(assetBundleName, out findBundle))
            {
                if (!add) { return null; }

                findBundle = new UnityEngine.GameObject(assetBundleName).AddComponent<AssetBundleInfo>();
                findBundle.transform.SetParent(this.transform);

                findBundle.assetBundleName = assetBundleName;
                findBundle.platformAssetBundle = platformAssetBundle;
                
                if (assetBundleSummary)
                {
                    findBundle.assetBundleSize = (int)assetBundleSummary.GetAssenBundleSize(assetBundleName);
                }

                // A size stored by SetAssetBundleSizes overrides the summary size.
                long assetBundleSize;
                if (mAssetBundleSizeDict.TryGetValue(assetBundleName, out assetBundleSize))
                {
                    findBundle.assetBundleSize = assetBundleSize;
                }

                mAssetBundleDict.Add(assetBundleName, findBundle);
                mAssetBundleList.Add(findBundle);

                onAddAssetBundle.Invoke(findBundle);
            }

            return findBundle;
        }

        /// <summary>
        /// Sums the sizes of registered bundles only; unknown names are logged and count as 0, and
        /// an empty argument list gives 0. It never creates bundles.
        /// </summary>
        public long GetAssetBundlesSize(params string[] assetBundleNames)
        {
            long bundlesSize = 0;
            for (int i = 0; i < assetBundleNames.Length; i++)
            {
                var bundle = GetAssetBundle(assetBundleNames[i].ToLower());
                if (!bundle)
                {
                    LogMon.LogWarning("AssetBundleManager.GetAssetBundleSize() warning : can't find AssetBundle(" + assetBundleNames[i].ToLower() + ") !!!");
                    continue;
                }

                bundlesSize += bundle.assetBundleSize;
            }

            return bundlesSize;
        }

        public void TraverseAssetBundles(System.Action<AssetBundleInfo> onTraverse)
        {
            for (int i = 0; i < mAssetBundleList.Count; i++)
            {
                onTraverse(mAssetBundleList[i]);
            }
        }

        /// <summary>
        /// Returns 0 for a bundle that is not registered, the same as for one that has not started.
        /// </summary>
        public float GetAssetBundleLoadingProgress(string assetBundleName)
        {
            assetBundleName = assetBundleName.ToLower();

            var bundle = GetAssetBundle(assetBundleName);
            if (!bundle) { return 0; }

            return bundle.loadingProgress;
        }
        
        public void Initialize()
        {
            InitializePlatform(AssetBundleExtension.GetPlatformName());
        }

        /// <summary>
        /// The platform bundle is created once, with its name kept in the given case, and it points
        /// at itself as its own platform bundle. A later call with a different name logs a failure
        /// and returns without loading, while a call with the same name requests its load again.
        /// The result arrives through _LoadedAssetBundle, which clears isInitializing.
        /// </summary>
        public void InitializePlatform(string platformName)
        {
            LogMon.Log(string.Format("AssetBundleManager.Initialize() : PlatformName({0}), Simulation Mode({1})", platformName, (isSimulationMode ? "Enabled" : "Disabled")));

            this.isInitializing = true;

            if (!string.IsNullOrEmpty(messageInitializing) && ManagerBase<DataProxy>.instance)
            {
                ManagerBase<DataProxy>.instance.AddLoadingLog(messageInitializing, true, false);
            }

            if (platformAssetBundle)
            {
                if (platformAssetBundle.assetBundleName != platformName)
                {
                    this.isInitializing = false;

                    if (!string.IsNullOrEmpty(messageInitializeFailed) && ManagerBase<DataProxy>.instance)
                    {
                        ManagerBase<DataProxy>.instance.AddLoadingLog(LocalizationManager.instance.Format(messageInitializeFailed, "invalid PlatformName"), false, true);
                    }

                    LogMon.LogError("AssetBundleManager.InitializePlatform() error : platformName(" + platformName + ") different from old platformName(" + platformAssetBundle.assetBundleName + ")");
                    return;
                }
            }
            else
            {
                platformAssetBundle = GetAssetBundle(platformName, true, false);
                platformAssetBundle.platformAssetBundle = platformAssetBundle;
            }

            platformAssetBundle.LoadAssetBundle(true, false, false, 0f);
        }

        /// <summary>
        /// Writes the failure to the loading log and the error log, then requests the same bundle
        /// again after loadingAssetBundleRetryDelay.
        /// </summary>
        public void OnErrorLoadingAssetBundle(AssetBundleInfo bundle)
        {
            if (!string.IsNullOrEmpty(messageInitializeFailed) && ManagerBase<DataProxy>.instance)
            {
                ManagerBase<DataProxy>.instance.AddLoadingLog(LocalizationManager.instance.Format(messageInitializeFailed, bundle.loadingError), false, true);
            }

            LogMon.LogError(string.Format("AssetBundleManager.OnErrorLoadingAssetBundle() error : bundle({0}), error({1}) !!!", bundle.ToString(), bundle.loadingError));
            bundle.LoadAssetBundle(true, false, false, loadingAssetBundleRetryDelay);
        }

        /// <summary>
        /// Strips the "platform/" prefix from each key, so "P/ui/common" becomes "ui/common" on
        /// platform P, then stores or overwrites the size. An already registered bundle is updated
        /// at once; bundles registered later take the stored size in GetAssetBundle.
        /// </summary>
        public void SetAssetBundleSizes(Dictionary<string, long> assetBundleSizes)
        {
            string platform = AssetBundleExtension.GetPlatformName() + "/";
            foreach (var pair in assetBundleSizes)
            {
                var key = pair.Key.Replace(platform, string.Empty);
                if (mAssetBundleSizeDict.ContainsKey(key))
                {
                    mAssetBundleSizeDict[key] = pair.Value;
                }
                else
                {
                    mAssetBundleSizeDict.Add(key, pair.Value);
                }

                var bundle = GetAssetBundle(key);
                if (bundle != null)
                {
                    bundle.assetBundleSize = pair.Value;
                }
            }
        }

        /// <summary>
        /// Handles the end of a bundle load. For the platform bundle it ends initialization,
        /// setting isInitialized only on Loaded and logging a failure otherwise. A bundle in
        /// LoadingFailed is requested again with no delay: the platform bundle always, which puts
        /// the manager back into initializing, and other bundles only when autoRetryOnFailed is
        /// set. OnLoadedAssetBundle runs last in every case.
        /// </summary>
        public void _LoadedAssetBundle(AssetBundleInfo bundle)
        {
            if (bundle.isPlatformAssetBundle)
            {
                this.isInitializing = false;

                if (bundle.status == AssetBundleInfo.Status.Loaded)
                {
                    this.isInitialized = true;

                    if (!string.IsNullOrEmpty(messageInitializeOK) && ManagerBase<DataProxy>.instance)
                    {
                        ManagerBase<DataProxy>.instance.AddLoadingLog(messageInitializeOK, false, false);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(messageInitializeFailed) && ManagerBase<DataProxy>.instance)
                    {
                        ManagerBase<DataProxy>.instance.AddLoadingLog(LocalizationManager.instance.Format(messageInitializeFailed, string.IsNullOrEmpty(bundle.loadingError) ? string.Empty : bundle.loadingError), false, true);
                    }
                }
            }

            if (bundle.status == AssetBundleInfo.Status.LoadingFailed)
            {
                if (autoRetryOnFailed || bundle.isPlatformAssetBundle)
                {
                    if (bundle.isPlatformAssetBundle)
                    {
                        this.isInitializing = true;

                        if (!string.IsNullOrEmpty(messageInitializing) && ManagerBase<DataProxy>.instance)
                        {
                            ManagerBase<DataProxy>.instance.AddLoadingLog(messageInitializing, true, false);
                        }
                    }

                    bundle.LoadAssetBundle(true, false, false, 0f);
                }
            }

            OnLoadedAssetBundle(bundle);
        }

        /// <summary>
        /// Hook for subclasses, called after the retry decision in _LoadedAssetBundle.
        /// </summary>
        protected virtual void OnLoadedAssetBundle(AssetBundleInfo bundle) { }

        /// <summary>
        /// Uses the first IPv4 address of this host; if there is none, the host part of the URL is
        /// empty. The platform name forms the path.
        /// </summary>
        public virtual string GetLocalAssetServerURL()
        {
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            string ip = string.Empty;
            for (int i = 0; i < host.AddressList.Length; i++)
            {
                IPAddress iPAddress = host.AddressList[i];
                if (iPAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    ip = iPAddress.ToString();
                    break;
                }
            }

            return string.Format("http://{0}:7888/{1}/", ip, AssetBundleExtension.GetPlatformName());
        }

        /// <summary>
        /// Returns an empty string when no platform manifest is loaded. Otherwise it looks at
        /// manifest bundles whose part before the first dot matches the requested name's, and picks
        /// the one whose variant comes earliest in activeVariants. With activeVariants {"hd","sd"}
        /// and bundles "ui.sd" and "ui.hd", a request for "ui" gives "ui.hd". Variants not in
        /// activeVariants score just below int.MaxValue, so the first of them is still chosen, with
        /// a warning. If no base name matches, the lower-cased input is returned.
        /// </summary>
        protected string RemapVariantName(string assetBundleName)
        {
            assetBundleName = assetBundleName.ToLower();

            if (!platformAssetBundleManifest) { return string.Empty; }

            string[] bundlesWithVariant = platformAssetBundleManifest.GetAllAssetBundlesWithVariant();

            string[] split = assetBundleName.Split('.');

            int bestFit = int.MaxValue;
            int bestFitIndex = -1;

            // Loop all the assetBundles with variant to find the best fit variant assetBundle.
            for (int i = 0; i < bundlesWithVariant.Length; i++)
            {
                string[] curSplit = bundlesWithVariant[i].Split('.');
                if (curSplit[0] != split[0]) { continue; }

                int found = System.Array.IndexOf(activeVariants, curSplit[1]);

                // If there is no active variant found. We still want to use the first
                if (found == -1) { found = int.MaxValue - 1; }

                if (found < bestFit)
                {
                    bestFit = found;
                    bestFitIndex = i;
                }
            }

            if (bestFit == int.MaxValue - 1)
            {
                UnityEngine.Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " + bundlesWithVariant[bestFitIndex]);
            }

            if (bestFitIndex != -1) { return bundlesWithVariant[bestFitIndex]; }

            return assetBundleName;
        }

        /// <summary>
        /// False before initialization even if the bundle itself is loaded, and false for
        /// unregistered names.
        /// </summary>
        public bool IsLoadedAssetBundle(string assetBundleName)
        {
            assetBundleName = assetBundleName.ToLower();

            if (!isInitialized) { return false; }

            var bundle = GetAssetBundle(assetBundleName);
            return bundle && bundle.isLoaded;
        }

        /// <summary>
        /// Does nothing before initialization. Otherwise the bundle is registered if needed and
        /// loaded unless it is already loaded; force requests a load regardless.
        /// </summary>
        public void LoadAssetBundle(string assetBundleName, bool loadDependencies = true, bool force = false)
        {
            assetBundleName = assetBundleName.ToLower();

            if (!isInitialized) { return; }

            var bundle = GetAssetBundle(assetBundleName, true);
            if (!force && bundle.isLoaded) { return; }

            bundle.LoadAssetBundle(loadDependencies, force, false, 0f);
        }

        public T LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
        {
            return LoadAsset(assetBundleName, assetName, typeof(T)) as T;
        }

        /// <summary>
        /// Synchronous path: the name is remapped to its variant and a load is requested. The asset
        /// is returned only if the bundle is already loaded at that point; otherwise the error is
        /// logged and null is returned.
        /// </summary>
        public UnityEngine.Object LoadAsset(string assetBundleName, string assetName, System.Type type)
        {
            assetBundleName = assetBundleName.ToLower();
            if (logLoadAsset)
            {
                LogMon.Log(string.Format("AssetBundleManager.LoadAsset() : Bundle({0}), Asset({1}), Type({2})", assetBundleName, assetName, type));
            }

            UnityEngine.Object asset = null;

            assetBundleName = RemapVariantName(assetBundleName);

            LoadAssetBundle(assetBundleName);

            AssetBundleInfo bundle = GetAssetBundle(assetBundleName);
            if (!bundle)
            {
                LogMon.LogError(string.Format("AssetBundleManager.LoadAsset() error : not exist AssetBundle, Bundle({0}), Asset({1}), Type({2}) !!!", assetBundleName, assetName, type));
                return null;
            }
            
            if (!bundle.isLoaded)
            {
                LogMon.LogError(string.Format("AssetBundleManager.LoadAsset() error : not loaded AssetBundle, Bundle({0}), Asset({1}), Type({2}), Status({3}), Error({4}) !!!", assetBundleName, assetName, type, bundle.status, string.IsNullOrEmpty(bundle.loadingError) ? string.Empty : bundle.loadingError));
                return null;
            }

            assetName = assetName.ToLower();

            // Matches the lower-cased name as a substring of the bundle's full asset paths, and
            // the last match wins, so "icon" can resolve to "assets/ui/icon.png". With no match,
            // the lower-cased name is used as given.
            string[] assetNames = bundle.assetBundle.GetAllAssetNames();
            for (int i = 0; i < assetNames.Length; i++)
            {
                if (assetNames[i].IndexOf(assetName) >= 0)
                {
                    assetName = assetNames[i];
                }
            }

            asset = bundle.LoadAsset(assetName, type);
            if (asset == null)
            {
                LogMon.LogError(string.Format("AssetBundleManager.LoadAsset() error : LoadAsset() failed, Bundle({0}), Asset({1}), Type({2}) !!!", assetBundleName, assetName, type));
            }

            return asset;
        }

        /// <summary>
        /// Unlike LoadAsset, this returns an operation at once, built from the remapped name,
        /// without checking registration or load state.
        /// </summary>
        public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, System.Type type)
        {
            assetBundleName = assetBundleName.ToLower();
            if (logLoadAsset)
            {
                LogMon.Log(string.Format("AssetBundleManager.LoadAssetAsync() : Bundle({0}), Asset({1}), Type({2})", assetBundleName, assetName, type));
            }

            AssetBundleLoadAssetOperation operation = null;

            assetBundleName = RemapVariantName(assetBundleName);

            LoadAssetBundle(assetBundleName);

            operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            
            return operation;
        }

        /// <summary>
        /// Follows the same steps as LoadAssetAsync but returns a level operation.
        /// </summary>
        public AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            assetBundleName = assetBundleName.ToLower();
            if (logLoadAsset)
            {
                LogMon.Log(string.Format("AssetBundleManager.LoadLevelAsync() : Bundle({0}), Level({1}), Additive({2})", assetBundleName, levelName, isAdditive));
            }

            AssetBundleLoadOperation operation = null;

            assetBundleName = RemapVariantName(assetBundleName);

            LoadAssetBundle(assetBundleName);

            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive);
            
            return operation;
        }

        public override bool hasAdminContent { get { return true; } }
        
        public void ClearCache()
        {
            UnityEngine.Caching.ClearCache();
        }

        /// <summary>
        /// Always runs on the singleton instance, so pressing the editor button on another copy
        /// initializes the active manager.
        /// </summary>
        public void TestInitialize()
        {
            if (ManagerBase<AssetBundleManager>.instance != this)
            {
                ManagerBase<AssetBundleManager>.instance.TestInitialize();
                return;
            }

            Initialize();
        }

        /// <summary>
        /// Each bundle draws its own admin entry, in registration order.
        /// </summary>
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            for (var i = 0; i < mAssetBundleList.Count; i++)
            {
                var bundle = mAssetBundleList[i];
                bundle.DrawAdmin();
            }
        }
    }
}
