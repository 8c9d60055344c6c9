/*
 * Console row that removes its entry through the game's ConsoleManager once fadeDuration seconds
 * pass after the entry's text or sprite last changed, checked only for ConsoleItem_Default
 * entries; with the default 5 s an entry updated at 12 s goes at 17 s, and each merged pickup
 * restarts the wait.
 */
using NorneFen.GDK;
using NorneFen.SNS;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	[ExecuteInEditMode]
	public class UIConsoleItem : NorneFen.UI.UIConsoleItem
	{
		#region Variables

		public float
			fadeDuration = 5f;

		#endregion

		#region Properties

		public ConsoleItem_Default consoleItemDefault
		{
			get
			{
				return consoleItem as ConsoleItem_Default;
			}
		}

		#endregion

		#region MonoBehaviout Functions

		override protected void Update()
		{
			base.Update();

			if (consoleItemDefault != null)
			{
				float itemUpdatedTime = consoleItemDefault.updatedTime;
				if (Time.time - itemUpdatedTime >= fadeDuration)
				{
					if (consoleItem != null)
					{
						ConsoleManager.instance.RemoveConsoleItem(consoleItem);
					}
					else
					{
						UIManager.Destroy(this.gameObject);
					}
				}
			}
		}

		#endregion
	}
}
