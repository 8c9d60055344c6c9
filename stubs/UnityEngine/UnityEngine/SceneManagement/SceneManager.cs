// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: scenes by name. Scenes are not
// written: loading one runs the builder that the start registered for its name with
// UnityPlayer.AddScene (a scene without one is empty), whose new objects go into that scene; a
// single load ends the objects of the scenes before it, except those kept with
// DontDestroyOnLoad, and makes the new one active. An asynchronous load ends on the next frame,
// and sceneLoaded is raised for each load.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		static readonly List<SceneData> sScenes = new List<SceneData>();
		static SceneData sActive;
		static SceneData sDontDestroyOnLoad;
		static SceneData sBuilding;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		internal static SceneData activeSceneData
		{
			get
			{
				EnsureFirstScene();
				return sActive;
			}
		}

		/// <summary>The player starts in the first scene, made on first use.</summary>
		static void EnsureFirstScene()
		{
			if (sActive != null)
				return;

			sActive = new SceneData { name = UnityPlayer.firstSceneName, buildIndex = 0, isLoaded = true };
			sScenes.Add(sActive);
		}

		/// <summary>Where a new game object goes: the scene being loaded while its builder runs, else the active one.</summary>
		internal static SceneData newObjectScene
		{
			get { return sBuilding ?? activeSceneData; }
		}

		internal static SceneData dontDestroyOnLoadScene
		{
			get
			{
				if (sDontDestroyOnLoad == null)
					sDontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
				return sDontDestroyOnLoad;
			}
		}

		internal static IEnumerable<SceneData> allScenes
		{
			get
			{
				foreach (SceneData scene in sScenes.ToArray())
					yield return scene;

				if (sDontDestroyOnLoad != null)
					yield return sDontDestroyOnLoad;
			}
		}

		internal static void Reset()
		{
			sScenes.Clear();
			sActive = null;
			sDontDestroyOnLoad = null;
			sBuilding = null;
		}

		public static int sceneCount { get { EnsureFirstScene(); return sScenes.Count; } }

		public static Scene GetActiveScene()
		{
			return activeSceneData.handle;
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded)
				return false;

			Scene old = GetActiveScene();
			sActive = scene.data;
			if (activeSceneChanged != null)
				activeSceneChanged(old, scene);
			return true;
		}

		public static Scene GetSceneAt(int index)
		{
			return sScenes[index].handle;
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData scene in sScenes)
			{
				if (scene.name == name)
					return scene.handle;
			}
			return default(Scene);
		}

		public static void LoadScene(string sceneName)
		{
			LoadScene(sceneName, LoadSceneMode.Single);
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			SceneData scene = BeginLoad(sceneName, -1, mode);
			UnityPlayer.AtFrameEnd(() => EndLoad(scene, mode));
		}

		public static void LoadScene(int sceneBuildIndex)
		{
			LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
		{
			LoadScene("Scene" + sceneBuildIndex, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return LoadSceneAsync(sceneName, LoadSceneMode.Single);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			SceneData scene = BeginLoad(sceneName, -1, mode);
			UnityPlayer.AtFrameEnd(() => UnityPlayer.AtFrameEnd(() =>
			{
				EndLoad(scene, mode);
				op.Complete();
			}));
			return op;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return LoadSceneAsync("Scene" + sceneBuildIndex, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			AsyncOperation op = new AsyncOperation();
			SceneData scene = GetSceneByName(sceneName).data;
			if (scene != null)
				Unload(scene);
			UnityPlayer.CompleteNextFrame(op);
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			return UnloadSceneAsync(scene.name);
		}

		static SceneData BeginLoad(string sceneName, int buildIndex, LoadSceneMode mode)
		{
			EnsureFirstScene();
			SceneData scene = new SceneData { name = sceneName, buildIndex = buildIndex };
			sScenes.Add(scene);
			return scene;
		}

		static void EndLoad(SceneData scene, LoadSceneMode mode)
		{
			if (scene.unloaded)
				return;

			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData old in sScenes.ToArray())
				{
					if (old != scene)
						Unload(old);
				}
				sActive = scene;
				Time.sLevelLoadTime = Time.sTime;
			}

			sBuilding = scene;
			try
			{
				UnityPlayer.BuildScene(scene.name);
			}
			finally
			{
				sBuilding = null;
			}

			scene.isLoaded = true;
			if (sceneLoaded != null)
				sceneLoaded(scene.handle, mode);
		}

		static void Unload(SceneData scene)
		{
			foreach (GameObject root in scene.roots.ToArray())
				Object.DestroyImmediate(root);

			scene.unloaded = true;
			scene.isLoaded = false;
			sScenes.Remove(scene);
			if (sActive == scene)
				sActive = sScenes.Count > 0 ? sScenes[0] : null;

			if (sceneUnloaded != null)
				sceneUnloaded(scene.handle);
		}
	}
}
