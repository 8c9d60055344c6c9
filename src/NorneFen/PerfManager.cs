/*
 * Measures the frame rate every frame and holds a performance option level, which it stores in
 * PlayerPrefs and pushes to registered IPerfHandler objects. Setting optionLevel to a new value
 * notifies all non-null handlers and saves. Load on awake restores the stored level through the
 * same setter, and a handler that registers later is told the current level right away. The admin
 * panel also toggles PerfTimer and reports its results.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

namespace NorneFen
{
    /// <summary>
    /// - fps 체크 및 performance option을 관리하는 Manager 클래스
    /// </summary>
    public class PerfManager : ManagerBase<PerfManager>
    {
        /// <summary>
        /// Static, so the window of recent fps samples and the minimum derived from it are shared
        /// by every PerfManager instance.
        /// </summary>
        static List<float> fpsList = new List<float>();

        public string KEY = "Performance";

        #region Parameters
        /// <summary>
        /// Smoothed frame duration in seconds; it starts at zero, so the first frames report a high
        /// fps.
        /// </summary>
        float mUpdateDeltaTime = 0.0f;
        int mOptionLevel = 0;
        public int fpsListSize = 100;

        public string fpsFormat = "N1";
        protected HashSet<IPerfHandler> mHandlers = new HashSet<IPerfHandler>();

        public static float framesPerSecond { get; private set; }
        public static float minFramesPerSecond { get; private set; }
        #endregion
        #region Properties
        public static string fpsString { get; private set; }
        /// <summary>
        /// 관리자 패널 잠금 여부
        /// </summary>
        public override bool hasAdminContent { get { return true; } }
        #endregion

        #region Saveable data Properties

        public int optionLevel
        {
            get { return mOptionLevel; }
            set
            {
                // Assigning the current level again does nothing: there is no notification and no
                // save.
                if (mOptionLevel == value)
                    return;
                
                mOptionLevel = value;

                NotifyOptionLevel();
                Save();
            }
        }

        #endregion

        #region Base Method
        /// <summary>
        /// AwakeChild() 실행후 호출되는 함수
        /// </summary>
        public override void OnPostAwake()
        {
            base.OnPostAwake();

            // Load goes through optionLevel, so a restored level other than 0 notifies handlers
            // and is written straight back.
            Load();
        }
        #endregion

        #region Update Method
        protected virtual void Update()
        {
            // Exponential moving average with weight 0.1: from 0.02 s, a 0.03 s frame gives 0.02 +
            // 0.001 = 0.021 s, which is about 47.6 fps.
            mUpdateDeltaTime += (Time.unscaledDeltaTime - mUpdateDeltaTime) * 0.1f;
            framesPerSecond = 1.0f / mUpdateDeltaTime;
            fpsList.Add(framesPerSecond);

            // Keeps at most fpsListSize samples by dropping the oldest one.
            if (fpsList.Count > fpsListSize)
            {
                fpsList.RemoveAt(0);
            }

            // The minimum is recomputed over the whole window every frame, so a slow sample stops
            // counting once it leaves the window.
            minFramesPerSecond = float.MaxValue;
            for (int i = 0; i < fpsList.Count; ++i)
            {
                if (fpsList[i] < minFramesPerSecond)
                {
                    minFramesPerSecond = fpsList[i];
                }
            }

            // With the N1 format this gives text such as "47.6 (30.2)", the current value followed
            // by the window minimum.
            fpsString = string.Format("{0} ({1})", framesPerSecond.ToString(fpsFormat), minFramesPerSecond.ToString(fpsFormat));
        }
        #endregion

        #region GUI Method
        public override void OnDrawAdminHeader()
        {
            base.OnDrawAdminHeader();

            // Writes usePerfTimer only when the toggle actually changed.
            bool use_perf_timer = UnityGUI.Toggle("Use PerfTimer", PerfTimer.usePerfTimer);
            if (use_perf_timer != PerfTimer.usePerfTimer)
                PerfTimer.usePerfTimer = use_perf_timer;

            if (UnityGUI.Button("Clear PerfTimer"))
            {
                PerfTimer.ResetAll();
            }
        }

        /// <summary>
        /// 관리자 패널 그리기
        /// </summary>
        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            UnityGUI.Label("PerfTimer ("+ PerfTimer.timerCount +")", string.Empty);
            UnityGUI.Label(PerfTimer.GetReport(), string.Empty);
        }
        #endregion

        #region Handler Method
        public void RegisterHandler(IPerfHandler handler)
        {
            if (!mHandlers.Contains(handler))
            {
                mHandlers.Add(handler);

                // A new handler is told the current level at once; a handler already registered is
                // ignored and gets no call.
                handler.OnOptionChanged(optionLevel);
            }
        }

        public void UnregisterHandler(IPerfHandler handler)
        {
            if (mHandlers.Contains(handler))
                mHandlers.Remove(handler);
        }
        
        void NotifyOptionLevel()
        {
            HashSet<IPerfHandler> alive_handlers = new HashSet<IPerfHandler>();

            // Notifies each non-null handler, then replaces the set with only those handlers.
            foreach (var item in mHandlers)
            {
                if (item != null)
                {
                    item.OnOptionChanged(optionLevel);

                    alive_handlers.Add(item);
                }
            }

            mHandlers = alive_handlers;
        }
        #endregion

        #region Save & Load Data
        public void Load()
        {
            string result = string.Empty;

            // Without a stored key, the level keeps its current value.
            if (!PlayerPrefs.HasKey(KEY))
                return;

            result = PlayerPrefs.GetString(KEY);

            var stat = JsonDotNetHelper.FromJson<Dictionary<string, object>>(result);

            if (stat == null)
                return;

            int option_level = 0;
            // The level is applied only when ParseInt reports success for the optionLevel entry;
            // other keys are ignored.
            if (MiniJSON.Util.ParseInt(stat, "optionLevel", ref option_level))
            {
                optionLevel = option_level;
            }
        }

        public void Save()
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            // Stored as a one-entry JSON object keyed optionLevel, the key that Load reads back.
            result.Add("optionLevel", optionLevel);
           
            PlayerPrefs.SetString(KEY, JsonDotNetHelper.ToJson(result));
        }
        #endregion
    }
}
