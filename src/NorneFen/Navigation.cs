/*
 * Loads scenes, keeps a history of visited scene names and maps the active scene to forward and
 * backward actions through regex rules. OnPostAwake seeds the history with the starting scene and
 * subscribes OnSceneLoaded, which clears the loading state and moves the loaded scene to the end
 * of the history. Update polls SceneManager each frame and raises onStartLoadScene and
 * onEndLoadScene when its loading flag changes. Every load entry point first returns when
 * AppManager.isQuitting is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using NorneFen.UI;

namespace NorneFen
{
    ///	<summary>
    ///	Navigation.
    /// </summary>
	public class Navigation : ManagerBase<Navigation>
	{
		[System.Serializable]
		public class Scene
		{
			public string		levelName;
			public ActionType	actionType	= ActionType.None;

			public string		levelToLoad;

			public DialogBase	dialog;
			public string		commonDialogType	= string.Empty;
		}

		public enum ActionType
		{
			None			= 0,
			LoadLevel		= 1,
			LoadLevelAsync	= 2,
			Dialog			= 3,
			CommonDialog	= 4,
		}

		[Description("Regex can not be used")]
		public string desc;
		public string rootScene;
	    public EventDelegates2<string,LoadSceneMode>	onStartLoadScene	= new EventDelegates2<string, LoadSceneMode>();
	    public EventDelegates0							onEndLoadScene		= new EventDelegates0();
	    [AdvancedList] public List<Scene>	forwardScenes      = new List<Scene>();
        [AdvancedList] public List<Scene>	backwardScenes     = new List<Scene>();

		/// <summary>
		/// While a level name is pending this reports its stream progress from Application;
		/// otherwise it returns mLoadingProgress, which OnSceneLoaded sets to 1.
		/// </summary>
		public float loadingProgress
		{
			get
			{
				if (string.IsNullOrEmpty(mLoadingLevel))
					return mLoadingProgress;

				return UnityEngine.Application.GetStreamProgressForLevel(mLoadingLevel);
			}
		}
		public bool		isLoadingScene			{ get; private set; }

        protected string        mLoadingLevel;
        public float            mLoadingProgress;
		public DialogBase		loadingDialog;
        /// <summary>
        /// The last entry is normally the active scene, and the truncate-then-append in
        /// OnSceneLoaded keeps any name from appearing twice.
        /// </summary>
        protected List<string>	mLevelHistory = new List<string>();

		//	########################################
		// MonoBehaviour 
		//	########################################

		public override void OnPostAwake ()
		{
			base.OnPostAwake();

			mLevelHistory.Add(SceneManager.GetActiveScene().name);
			SceneManager.sceneLoaded += OnSceneLoaded;
        }
	    
	    protected virtual void	OnDestroy()
	    {
			SceneManager.sceneLoaded -= OnSceneLoaded;
        }

		void Update()
		{
			bool isLoadingScene = false;
			// Stops at the first scene not yet loaded; a loaded scene named like the pending level
			// clears mLoadingLevel.
			for (int index = 0; index < SceneManager.sceneCount; ++index)
			{
				UnityEngine.SceneManagement.Scene scene = SceneManager.GetSceneAt(index);
				if (scene.isLoaded)
				{
					if (mLoadingLevel == scene.name)
						mLoadingLevel = string.Empty;
				}
				else
				{
					isLoadingScene = true;
					break;
				}
			}

			// Events fire only when the flag changes. LoadSceneAsync and ProcessLoadScene set the
			// flag themselves, so here onStartLoadScene, with an empty name, fires only for loads
			// started elsewhere, while onEndLoadScene fires once every scene reports loaded.
			if (this.isLoadingScene != isLoadingScene)
			{
				this.isLoadingScene = isLoadingScene;
				if (this.isLoadingScene)
				{
					onStartLoadScene.Invoke(string.Empty, LoadSceneMode.Single);
				}
				else
				{
					mLoadingLevel = string.Empty;
					onEndLoadScene.Invoke();
				}
			}
		}

		//	########################################
		// functions 
		//	########################################

        public bool	GoBackHistory()
        {
            // The last entry is the current scene, so the target is the one before it: history
            // Title, Menu, Stage loads Menu, and OnSceneLoaded then trims the history to Title,
            // Menu.
            if (mLevelHistory.Count <= 1)
                return false;

            LoadSceneAsync(mLevelHistory[mLevelHistory.Count - 2], LoadSceneMode.Single);
            return true;
        }

		public bool	GoRoot()
		{
			if (string.IsNullOrEmpty(rootScene))
				return false;

			LoadSceneAsync(rootScene, LoadSceneMode.Single);
			return true;
		}

        public bool	GoBack()
        {
            return GoBack(0);
        }
        public bool	GoBack(float delay)
        {
            // The first rule matching the active scene wins and true is returned even when its
            // action does nothing, such as None or a dialog with no DialogManager; with no match
            // it falls back to the history.
            for (int index = 0; index < backwardScenes.Count; ++index)
            {
                var item = backwardScenes[index];
                if (false == Regex.IsMatch(SceneManager.GetActiveScene().name, item.levelName))
                    continue;

                switch (item.actionType)
                {
                case ActionType.LoadLevel:
                    // Dropping the current scene and everything after it keeps it out of the
                    // history once the target loads.
                    RemoveHistory(SceneManager.GetActiveScene().name);
                    StartCoroutine(ProcessLoadScene(item.levelToLoad, delay, LoadSceneMode.Single));
                    break;
                case ActionType.LoadLevelAsync:
                    RemoveHistory(SceneManager.GetActiveScene().name);
                    LoadSceneAsync(item.levelToLoad, delay, LoadSceneMode.Single);
                    break;
                case ActionType.Dialog:
                    if (DialogManager.instance)
                        DialogManager.instance._OpenDialog(item.dialog);
                    break;
                case ActionType.CommonDialog:
                    if (DialogManager.instance)
                        DialogManager.instance._OpenDialog(item.commonDialogType);
                    break;
                }
                return true;
            }

            return GoBackHistory();
        }

        public bool	GoForward()
        {
            for (int index = 0; index < forwardScenes.Count; ++index)
            {
                var item = forwardScenes[index];
                if (false == Regex.IsMatch(SceneManager.GetActiveScene().name, item.levelName))
                    continue;

                // Unlike GoBack there is no delay, a CommonDialog rule matches without acting, and
                // no matching rule returns false rather than going back through the history.
                switch (item.actionType)
                {
                case ActionType.LoadLevel:
					this.LoadScene(item.levelToLoad);
                    break;
                case ActionType.LoadLevelAsync:
                    LoadSceneAsync(item.levelToLoad);
                    break;
                case ActionType.Dialog:
                    if (DialogManager.instance)
                        DialogManager.instance._OpenDialog(item.dialog);
                    break;
                }
                return true;
            }

            return false;
        }

		//	########################################
		// Scene 로드 
		//	########################################

		public void	LoadScene(string scene, float delay=0, LoadSceneMode loadMode=LoadSceneMode.Single)
		{
			if (AppManager.isQuitting)
				return;

			StartCoroutine(ProcessLoadScene(scene, delay , loadMode));
		}

		public void	LoadSceneAsync(string scene, float delay, LoadSceneMode loadMode=LoadSceneMode.Single)
		{
			if (AppManager.isQuitting)
				return;

			StartCoroutine(ProcessLoadSceneAsync(scene, delay, loadMode));
		}

		public AsyncOperation	LoadSceneAsync(string scene, LoadSceneMode loadMode=LoadSceneMode.Single)
		{
			if (AppManager.isQuitting)
				return null;

			if (SceneManager.GetActiveScene().name == scene)
				return null;

			// A load is refused while a pending level is not yet loaded, so only one async load at
			// a time goes through this method.
			if (false == string.IsNullOrEmpty(mLoadingLevel)
					&& false == SceneManager.GetSceneByName(mLoadingLevel).isLoaded)
			{
				LogMon.LogWarning("Navigation.LoadSceneAsync()... Level(" + mLoadingLevel + ") is loading.....!!");
				return null;
			}

			// Shows loadingDialog, passing "<Loading>", when it is set, otherwise the
			// DialogManager's own loading screen.
			if (DialogManager.instance)
			{
				if (loadingDialog)
					DialogManager.instance._OpenDialog(loadingDialog, "<Loading>");
				else
					DialogManager.instance.StartLoadingScene("LoadScene");
			}

			mLoadingLevel	= scene;
			mLoadingProgress= 0;

			isLoadingScene	= true;

			onStartLoadScene.Invoke(scene, loadMode);
			return SceneManager.LoadSceneAsync(scene, loadMode);
		}

		public IEnumerator	ProcessLoadSceneAsync(string scene, float delay, LoadSceneMode loadMode=LoadSceneMode.Single)
		{
			if (AppManager.isQuitting)
				yield break;

			if (delay > 0)
				yield return UnityUtil.WaitForSeconds(delay);

			// When LoadSceneAsync refuses the load it returns null, and yielding null just waits
			// one frame.
			var asyncOp = LoadSceneAsync(scene, loadMode);
			yield return asyncOp;
		}

		public IEnumerator	ProcessLoadScene(string scene, float delay, LoadSceneMode loadMode=LoadSceneMode.Single)
        {
			if (AppManager.isQuitting)
				yield break;

            if (delay > 0)
				yield return UnityUtil.WaitForSeconds(delay);

			isLoadingScene	= true;

			onStartLoadScene.Invoke(scene, loadMode);
            SceneManager.LoadScene(scene, loadMode);
        }

		//	########################################
		// 기록 관리 
		//	########################################

		public void	ClearHistory(bool includeCurrent)
		{
			// includeCurrent true leaves the history empty; false keeps only the active scene's
			// name.
			mLevelHistory.Clear();
			if (false == includeCurrent)
				mLevelHistory.Add(SceneManager.GetActiveScene().name);
		}

		public void	RemoveHistory(string levelName)
		{
			// Removes the first match and everything after it: A, B, C, B without B leaves A.
			for (int index = 0; index < mLevelHistory.Count; ++index)
			{
				if (mLevelHistory[index] == levelName)
				{
					mLevelHistory.RemoveRange(index, mLevelHistory.Count - index);
					break;
				}
			}
		}
		
		//	########################################
		// callback & message 
		//	########################################

		protected virtual void	OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode mode)
		{
			mLoadingLevel	= string.Empty;
			mLoadingProgress= 1;

			// Uses the active scene's name rather than the scene argument, truncating at its
			// earlier visit before appending it, so returning to a scene drops the path after it.
			RemoveHistory(SceneManager.GetActiveScene().name);
			mLevelHistory.Add(SceneManager.GetActiveScene().name);
		}
	}
}
