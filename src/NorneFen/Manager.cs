/*
 * Base for managers, with static helpers that find a prefab among all loaded objects and resolve a
 * running instance through the manager root. An object counts as the prefab until its Awake runs
 * in play mode, and that Awake also sets the shared isPlaying flag.
 */
using UnityEngine;
using System.Collections;

namespace NorneFen
{
	//! DataObservable
	public class Manager : DataContainer, IPrefab, IManagerBase
	{
		/// <summary>
		/// Static and shared by all managers; set on the first play-mode Awake and not reset here.
		/// </summary>
		public static bool isPlaying { get; private set; }

		virtual public bool debug
		{
			get
			{
				return AppManager.debugMode;
			}

			// Assignments are ignored; the value always comes from AppManager.debugMode.
			set { }
		}

		virtual public bool hasAdminContent { get { return false; } }

		public bool isPrefab { get { return mIsPrefab; } }

		/// <summary>
		/// Returns the first object still flagged as a prefab, or null when there is none.
		/// </summary>
		public static T GetPrefab<T>(T[] objects) where T : MonoBehaviour, IPrefab
		{
			for (int i = 0; i < objects.Length; i++)
			{
				if (objects[i].isPrefab)
				{
					return objects[i];
				}
			}

			return null;
		}

		public static T GetPrefab<T>(ref T prefab) where T : MonoBehaviour, IPrefab
		{
			// FindObjectsOfTypeAll also returns assets and inactive objects; the result is cached
			// in prefab.
			if (!prefab)
				prefab = GetPrefab<T>(Resources.FindObjectsOfTypeAll(typeof(T)) as T[]);

			return prefab;
		}

		public static T GetInstance<T>(ref T instance, ref T prefab) where T : MonoBehaviour, IPrefab
		{
			// Before play starts, the root is asked on each call without caching; in play mode the
			// first non-null result is cached in instance.
			if (isPlaying == false)
			{
				if (!ManagerLauncherBase.managerRoot)
					return null;

				return ManagerLauncherBase.managerRoot.GetManager<T>();
			}
			else if (!instance && !instance && ManagerLauncherBase.managerRoot)
			{
				instance = ManagerLauncherBase.managerRoot.GetManager<T>();
			}

			return instance;
		}

		private bool mIsPrefab = true;
		#region UGUI Event Functions
		virtual protected void Awake()
		{
			if (Application.isPlaying)
			{
				isPlaying = true;
				mIsPrefab = false;
			}
		}
		#endregion

		virtual public void OnPostAwake() { }

		virtual public IEnumerator _ProcessRestart_PrepareSerialization()
		{
			yield break;
		}

		virtual public IEnumerator _ProcessRestart_Serialize()
		{
			yield break;
		}

		virtual public IEnumerator _ProcessRestart_EndSession()
		{
			yield break;
		}

		virtual public IEnumerator _ProcessRestart_StartSession()
		{
			yield break;
		}

		#region AdminGUIBehaviour
		virtual public void OnDrawAdmin() { }

		virtual public void OnDrawAdminHeader() { }
		#endregion
	}
}
