using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen
{
	public class DlgAdmin : DlgCommon
	{
		#region UGUI Event Functions
		override protected void Awake()
		{
			// Cleared again in OnDestroy; the flag tells other handlers of the escape key to stand
			// down while admin is open.
			base.Awake();

			// if admin is open, then lock other behaviour which is using escape key.
			ManagerRoot.instance.showAdmin = true;
		}

		override protected void OnDestroy()
		{
			base.OnDestroy();

			if (ManagerRoot.instance)
				ManagerRoot.instance.showAdmin = false;
		}
		#endregion
	}
}
