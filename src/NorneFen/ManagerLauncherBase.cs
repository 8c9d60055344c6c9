using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Puts the manager root in play: the first launcher to wake instantiates the root prefab once
	/// and keeps it across scenes; launchers in later scenes find it already there.
	/// </summary>
	public abstract class ManagerLauncherBase : MonoBehaviour
	{
		public static ManagerRoot managerRoot;

		/// <summary>
		/// The root prefab that the launcher instantiates.
		/// </summary>
		abstract public ManagerRoot managerPrefabRef { get; }

		#region UGUI Event Functions
		virtual protected void Awake()
		{
			if (managerRoot)
				return;

			managerRoot = Instantiate(managerPrefabRef);
			DontDestroyOnLoad(managerRoot.gameObject);

			// Every manager has woken inside Instantiate, so each can now reach the others.
			managerRoot.PostAwake();
		}
		#endregion
	}
}
