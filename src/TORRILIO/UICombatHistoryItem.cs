/*
 * One row of the combat history grid. InitItem fetches its event by paged index, hiding the row
 * when there is none, shows the opponent's SNS profile when the event names a user, and
 * instantiates a UI item per drop; ReleaseItem destroys those, clears the event and unsubscribes.
 * The result flags all read true while no event is set.
 */
using System;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;
using NorneFen.Grid;
using NorneFen.SNS;
using UnityEngine;

namespace TORRILIO
{
	public class UICombatHistoryItem : GridItem
	{
		#region Variables

		public string uiItemType = "Item.Common";

		public UISNSUser uiSnsUser;
		public Transform itemParent;

		LoginUser mLoginUser;
		CombatEvent mCombatEvent;

		List<UIItem> mItemList = new List<UIItem>();

		#endregion

		#region Properties

		public UICombatHistory uiCombatHistory
		{
			get
			{
				return grid as UICombatHistory;
			}
		}

		[DataObservable]
		public CombatEvent combatEvent
		{
			get
			{
				return mCombatEvent;
			}

			set
			{
				if (this.CheckUpdateData<CombatEvent>(null, ref mCombatEvent, value))
				{
					this.UpdateData();
				}
			}
		}

		[DataObservable]
		public bool huntingEvent
		{
			get
			{
				return (combatEvent == null || combatEvent.result == CombatResult.Hunting);
			}
		}

		[DataObservable]
		public bool deadEvent
		{
			get
			{
				return (combatEvent == null || combatEvent.result == CombatResult.Dead);
			}
		}

		[DataObservable]
		public bool winEvent
		{
			get
			{
				return (combatEvent == null || combatEvent.isWon);
			}
		}

		[DataObservable]
		public bool loseEvent
		{
			get
			{
				return (combatEvent == null || combatEvent.isLost);
			}
		}

		[DataObservable]
		public bool drawEvent
		{
			get
			{
				return (combatEvent == null || combatEvent.isPortal);
			}
		}

		[DataObservable]
		public bool hasVsCharacter
		{
			get
			{
				return combatEvent == null || !!combatEvent.vsCharacter;
			}
		}

		#endregion

		#region Functions

		protected override void InitItem()
		{
			base.InitItem();

			// Goes through the observable setter, which pushes data to bindings when the event
			// changed.
			combatEvent = uiCombatHistory.GetCombatEvent(pagedIndex);
			if (combatEvent == null)
			{
				gameObject.SetActive(false);
				return;
			}
			gameObject.SetActive(true);

			if (combatEvent.vsUserId != Guid.Empty)
			{
				if (!!uiSnsUser)
				{
					uiSnsUser.gameObject.SetActive(true);
				}

				mLoginUser = LoginManager.instance.GetUser(combatEvent.vsUserId, true);
				// A static event shared by all rows; ReleaseItem removes this handler again.
				LoginUser.onLoadUserData.Add(OnLoadUserData);
			}
			else
			{
				if (!!uiSnsUser)
				{
					uiSnsUser.gameObject.SetActive(false);
				}

				mLoginUser = null;
			}

			// Covers a user whose data had already loaded before the handler was added.
			if (mLoginUser != null && mLoginUser.isLoaded)
			{
				OnLoadUserData(mLoginUser, string.Empty);
			}

			if (!!itemParent && !string.IsNullOrEmpty(uiItemType))
			{
				itemParent.ClearChildren();

				for (int i = 0; i < combatEvent.dropItems.Count; i++)
				{
					// Each drop gets its own instance of the uiItemType template, tracked in
					// mItemList so ReleaseItem can destroy it.
					UIItem uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, itemParent);
					uiItem.item = combatEvent.dropItems[i].item as Item;
					uiItem.itemCount = combatEvent.dropItems[i].itemCount;
					mItemList.Add(uiItem);
				}
			}
		}

		protected override void ReleaseItem()
		{
			base.ReleaseItem();

			for (int i = 0; i < mItemList.Count; i++)
			{
				UIManager.Destroy(mItemList[i].gameObject);
			}
			mItemList.Clear();
			
			if (!!itemParent)
			{
				itemParent.ClearChildren();
			}

			combatEvent = null;
			LoginUser.onLoadUserData.Remove(OnLoadUserData);
		}

		private void OnLoadUserData(LoginUser loginUser, string error)
		{
			if (mLoginUser == null)
			{
				return;
			}

			// The static event fires for every user, so data for anyone but this row's opponent is
			// ignored.
			if (loginUser != mLoginUser)
			{
				return;
			}

			// Only the first linked SNS account is shown; a user with none leaves the view as it
			// was.
			if (!!uiSnsUser && mLoginUser.snsUsers.Count > 0)
			{
				uiSnsUser.snsUser = mLoginUser.snsUsers[0];
			}
		}

		#endregion
	}
}
