/*
 * Grid of the combat events in a CombatHistory. Assigning a different history clears the list,
 * returns to the first page, refreshes the events and sizes the grid to their count; rows fetch
 * their event through GetCombatEvent, which gives null for an out-of-range index or no history.
 */
using System;
using NorneFen;
using NorneFen.UI;
using NorneFen.Grid;
using UnityEngine;

namespace TORRILIO
{
	public class UICombatHistory : Grid
	{
		#region Variables

		CombatHistory mCombatHistory;

		#endregion

		#region Properties

		[DataObservable]
		public CombatHistory combatHistory
		{
			get
			{
				return mCombatHistory;
			}

			set
			{
				if (this.CheckUpdateData<CombatHistory>("combatHistory", ref mCombatHistory, value))
				{
					RefreshHistory();
				}
			}
		}

		#endregion

		#region Constructor

		public UICombatHistory()
		{
		}

		#endregion

		#region Functions

		protected virtual void RefreshHistory()
		{
			ClearList(false);

			currentPage = 0;

			if (!combatHistory)
			{
				return;
			}

			combatHistory.RefreshCombatEvents(false);

			SetupSize(combatHistory.combatEventList.Count);
			InitList();
		}

		public CombatEvent GetCombatEvent(int index)
		{
			if (!combatHistory || index < 0 || index >= combatHistory.combatEventList.Count)
			{
				return null;
			}

			return combatHistory.combatEventList[index];
		}

		#endregion
	}
}
