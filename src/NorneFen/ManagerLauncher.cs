/*
 * Supplies the ManagerRoot prefab to the launcher base through a serialized field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen
{
	public class ManagerLauncher : ManagerLauncherBase
	{
		public ManagerRoot managerPrefab;

		override public ManagerRoot managerPrefabRef { get { return managerPrefab; } }
	}
}
