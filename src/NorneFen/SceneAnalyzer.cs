/*
 * Admin panel that draws a foldable GameObject hierarchy and counts components by type.
 * DrawAnalysis reruns AnalyzeScene at most once per analyzeTime seconds of unscaled time.
 * AnalyzeScene tallies every Component returned by FindObjectsOfType under its type name.
 * CommitComponentCount then pushes each type's tally into a rolling history capped at
 * countCapacity and sorts the types by latest count, highest first. Which scenes and objects are
 * expanded is kept across frames in mOpenedAdminScenes and mOpenedAdminObjects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using UnityEngine.SceneManagement;

namespace NorneFen
{
	public class SceneAnalyzer : ManagerBase<SceneAnalyzer>
	{
		[System.Serializable]
		public class ComponentInfo
		{
			/// <summary>
			/// Committed counts, oldest first; Commit keeps it at most the given capacity long.
			/// </summary>
			public List<int> countList = new List<int>();

			public string componentType;
			
			public ComponentInfo(string componentType)
			{
				this.componentType = componentType;
			}

			public int lastCount { get { return countList.Count == 0 ? 0 : countList[countList.Count - 1]; } }

			public int startCount { get { return countList.Count == 0 ? 0 : countList[0]; } }

			public void AddCount()
			{
				// mCount is the pending tally for the current pass; it becomes visible only after
				// Commit.
				mCount++;
			}

			public void Commit(int capacity)
			{
				countList.Add(mCount);
				mCount = 0;

				// Example: capacity 20 with 21 entries drops the oldest one; lowering capacity
				// trims several entries in one call.
				while (countList.Count > capacity)
				{
					countList.RemoveAt(0);
				}
			}

			int mCount;
		}

		public float analyzeTime = 1f;
		public int countCapacity = 20;

		public int totalGameObjectCount { get; private set; }
		public int totalComponentCount { get; private set; }
		
		Dictionary<string, ComponentInfo> mComponentInfoDict = new Dictionary<string, ComponentInfo>();
		List<ComponentInfo> mComponentInfoList = new List<ComponentInfo>();
		HashSet<GameObject> mGameObjects = new HashSet<GameObject>();

		/// <summary>
		/// Starting at 0 means the first DrawAnalysis call analyzes at once, because unscaledTime
		/// is already at least 0.
		/// </summary>
		float mLastAnalyzedTime = 0f;

		public override bool hasAdminContent { get { return true; } }

		public void AnalyzeScene()
		{
			mLastAnalyzedTime = Time.unscaledTime;

			Component [] components = FindObjectsOfType<Component>();
			totalComponentCount = components.Length;

			for (int i = 0; i < components.Length; ++i)
			{
				// A type missing from this pass still gets a 0 committed, because
				// CommitComponentCount walks every known type.
				AddComponentCount(components[i]);
			}

			CommitComponentCount();
		}

		bool mShowAnalysis = false;

		HashSet<Object> mOpenedAdminObjects = new HashSet<Object>();

		HashSet<string> mOpenedAdminScenes = new HashSet<string>();

		bool mShowHirarchy = true;

		public override void OnDrawAdminHeader()
		{
			base.OnDrawAdminHeader();

			UnityGUI.BeginHorizontal();
			
			if (mShowHirarchy)
			{
				if (UnityGUI.Button("HIERARCHY"))
				{
					mShowHirarchy = false;
				}
			}
			else if (UnityGUI.Button("hierarchy"))
			{
				mShowHirarchy = true;
			}

			if (mShowAnalysis)
			{
				if (UnityGUI.Button("ANALYSIS"))
				{
					mShowAnalysis = false;
				}
			}
			else
			{
				if (UnityGUI.Button("analysis"))
				{
					mShowAnalysis = true;
				}
			}

			if (UnityGUI.Button("Clear Analysis"))
			{
				// Drops all type histories, but the totals keep their last values until the next
				// analysis.
				Clear();
			}
			
			UnityGUI.EndHorizontal();
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			if (mShowHirarchy)
			{
				DrawHierarchy();
			}
			
			if (mShowAnalysis)
			{
				DrawAnalysis();
			}
		}

		public void DrawAnalysis()
		{
			if (mLastAnalyzedTime + analyzeTime <= Time.unscaledTime)
			{
				AnalyzeScene();
			}

			UnityGUI.Label("Total GameObjects :", totalGameObjectCount.ToString("N0"));
			UnityGUI.Label("Total Components :", totalComponentCount.ToString("N0"));
			UnityGUI.Label("--------------------", string.Empty);

			for (int i = 0; i < mComponentInfoList.Count; ++i)
			{
				var componentInfo = mComponentInfoList[i];

				UnityGUI.Label(componentInfo.componentType, componentInfo.lastCount.ToString("N0"));
			}
		}

		public void DrawHierarchy()
		{
			if (ManagerRoot.instance)
			{
				// The manager root object is drawn first, without indent and outside any scene
				// toggle.
				DrawHierarchy(ManagerRoot.instance.gameObject);
			}

			for (int i = 0; i < SceneManager.sceneCount; ++i)
			{
				var scene = SceneManager.GetSceneAt(i);

				// Open state is keyed by scene name, so two loaded scenes with the same name open
				// and close together.
				var opened =  mOpenedAdminScenes.Contains(scene.name);

				UnityGUI.BeginHorizontal();
				UnityGUI.Label(scene.name);

				if (opened)
				{
					if (UnityGUI.Button("Close"))
					{
						opened = false;
						mOpenedAdminScenes.Remove(scene.name);
					}
				}
				else
				{
					if (UnityGUI.Button("Open"))
					{
						opened = true;
						mOpenedAdminScenes.Add(scene.name);
					}
				}
				UnityGUI.EndHorizontal();

				if (opened)
				{
					DrawSceneHierarchy(scene);
				}
			}
		}

		public void DrawSceneHierarchy(Scene scene)
		{
			var rootGameObjects = scene.GetRootGameObjects();

			for (int i = 0; i < rootGameObjects.Length; ++i)
			{
				var rootGameObject = rootGameObjects[i];

				DrawHierarchy(rootGameObject, "  ");
			}
		}
		
		public void DrawHierarchy(GameObject gameObject, string indent = "")
		{
			var opened = mOpenedAdminObjects.Contains(gameObject);

			UnityGUI.BeginHorizontal();
			
			if (gameObject.activeInHierarchy)
			{
				UnityGUI.Label(indent + gameObject.name);
			}
			else
			{
				// Objects inactive in the hierarchy are drawn gray using a rich-text color tag.
				UnityGUI.Label(string.Format("<color=#{0}>{1}{2}</color>", ColorUtility.ToHtmlStringRGB(Color.gray), indent, gameObject.name));
			}

			// Only objects with children get a toggle, so leaf objects are never added to
			// mOpenedAdminObjects.
			if (gameObject.transform.childCount > 0)
			{
				if (opened)
				{
					if (UnityGUI.Button("Close"))
					{
						opened = false;
						mOpenedAdminObjects.Remove(gameObject);
					}
				}
				else
				{
					if (UnityGUI.Button("Open"))
					{
						opened = true;
						mOpenedAdminObjects.Add(gameObject);
					}
				}
			}
			
			UnityGUI.EndHorizontal();

			// opened is updated in the same frame as the click, so children appear right away.
			if (opened)
			{
				for (int i = 0; i < gameObject.transform.childCount; ++i)
				{
					var child = gameObject.transform.GetChild(i).gameObject;

					DrawHierarchy(child, indent + "  ");
				}
			}
		}

		public void Clear()
		{
			mComponentInfoDict.Clear();
			mComponentInfoList.Clear();
		}

		void AddComponentCount(Component component)
		{
			var componentType = component.GetType().Name;

			if (!mGameObjects.Contains(component.gameObject))
			{
				mGameObjects.Add(component.gameObject);
			}

			ComponentInfo componentInfo = null;
			if (!mComponentInfoDict.TryGetValue(componentType, out componentInfo))
			{
				componentInfo = new ComponentInfo(componentType);

				mComponentInfoDict.Add(componentType, componentInfo);
				mComponentInfoList.Add(componentInfo);
			}

			componentInfo.AddCount();
		}

		void CommitComponentCount()
		{
			for (int i = 0; i < mComponentInfoList.Count; ++i)
			{
				mComponentInfoList[i].Commit(countCapacity);
			}

			// The set is cleared after each commit, so the total counts distinct GameObjects seen
			// in one pass.
			totalGameObjectCount = mGameObjects.Count;
			mGameObjects.Clear();

			// Sorting the list changes display order only; the dictionary still finds each type by
			// name.
			mComponentInfoList.Sort(CompareComponentInfo);
		}
		
		protected virtual int CompareComponentInfo(ComponentInfo c1, ComponentInfo c2)
		{
            // Descending by latest count: for c1 = 5 and c2 = 12 the result is 7, so c1 sorts
            // after c2.
            return c2.lastCount - c1.lastCount;
		}

		static StringBuilder sb = new StringBuilder();
	}
}
