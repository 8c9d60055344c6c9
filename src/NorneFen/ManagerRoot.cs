using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// The root object whose children are the managers: finds a manager by type, tells all of
	/// them when they have woken, runs the restart steps across them and shows the admin GUI.
	/// </summary>
	public class ManagerRoot : MonoBehaviour
	{
		public static ManagerRoot instance { get; private set; }

		/// <summary>
		/// While true the admin GUI is drawn, and handlers of the escape key stand down.
		/// </summary>
		public bool showAdmin;

		private readonly Dictionary<Type, MonoBehaviour> mManagers = new Dictionary<Type, MonoBehaviour>();
		private IManagerBase mAdminManager;
		private Vector2 mAdminScroll;

		#region UGUI Event Functions
		virtual protected void Awake()
		{
			instance = this;
		}

		virtual protected void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		virtual protected void OnGUI()
		{
			if (!showAdmin)
				return;

			UnityGUI.BeginGUI();
			UnityGUI.BeginHorizontal();
			foreach (IManagerBase manager in GetManagers())
			{
				if (manager.hasAdminContent && UnityGUI.Button(((MonoBehaviour)manager).name))
					mAdminManager = manager;
			}
			UnityGUI.EndHorizontal();

			if (mAdminManager != null && (MonoBehaviour)mAdminManager)
			{
				mAdminManager.OnDrawAdminHeader();
				mAdminScroll = UnityGUI.BeginScrollView(mAdminScroll);
				mAdminManager.OnDrawAdmin();
				UnityGUI.EndScrollView();
			}
			UnityGUI.EndGUI();
		}
		#endregion

		/// <summary>
		/// The first manager in the hierarchy that is a T, a subclass too; inactive ones count.
		/// </summary>
		public T GetManager<T>() where T : MonoBehaviour
		{
			MonoBehaviour manager;
			if (!mManagers.TryGetValue(typeof(T), out manager) || !manager)
			{
				manager = GetComponentInChildren<T>(true);
				mManagers[typeof(T)] = manager;
			}

			return manager as T;
		}

		public IManagerBase[] GetManagers()
		{
			return GetComponentsInChildren<IManagerBase>(true);
		}

		/// <summary>
		/// Calls OnPostAwake on every manager once all of them have woken.
		/// </summary>
		public void PostAwake()
		{
			foreach (IManagerBase manager in GetManagers())
				manager.OnPostAwake();
		}

		/// <summary>
		/// Each step runs on every manager before the next step starts: prepare serialization,
		/// serialize, end the session.
		/// </summary>
		public IEnumerator ProcessRestart_CloseSession()
		{
			IManagerBase[] managers = GetManagers();
			for (int i = 0; i < managers.Length; i++)
				yield return managers[i]._ProcessRestart_PrepareSerialization();

			for (int i = 0; i < managers.Length; i++)
				yield return managers[i]._ProcessRestart_Serialize();

			for (int i = 0; i < managers.Length; i++)
				yield return managers[i]._ProcessRestart_EndSession();
		}

		public IEnumerator ProcessRestart_OpenSession()
		{
			IManagerBase[] managers = GetManagers();
			for (int i = 0; i < managers.Length; i++)
				yield return managers[i]._ProcessRestart_StartSession();
		}
	}
}
