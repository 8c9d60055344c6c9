/*
 * Dialog that, when it starts, gives its combat history grid the local character's history unless
 * one was already assigned.
 */
using NorneFen;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UIDlgCombatHistory : UIDlgCommon
	{
		#region Variables

		public UICombatHistory uiCombatHistory;

		#endregion

		#region MonoBehaviour Functions

		override protected void Start()
		{
			base.Start();

			if (!!uiCombatHistory && !uiCombatHistory.combatHistory)
			{
				uiCombatHistory.combatHistory = D.selfCharacter.combatHistory;
			}
		}

		#endregion
	}
}
