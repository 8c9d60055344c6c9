/*
 * One row of the friend-level reward list. Assigning reward destroys the old item icons and builds
 * new ones from a UI template under itemParent, skipping entries that are invalid or not marked
 * inReward, then refreshes bindings. The received and receivable flags ask the self player about
 * the reward level. A receive click asks the self character to claim that level and then
 * refreshes.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UISNSFriendsReward : DataContainer
	{
		private SNSManager.FriendsReward mReward;

		public Transform itemParent;
		public string uiItemName;

		private List<UIItem>	mUiItemList = new List<UIItem>();

		[DataObservable]
		public SNSManager.FriendsReward reward
		{
			get { return mReward; }
			set
			{
				if (this.CheckUpdateData("reward", ref mReward, value))
				{
					RefreshReward();
				}
			}
		}

		[DataObservable]
		public bool isReceivedReward
		{
			// && binds tighter than ||, so a null reward counts as received, and a missing self
			// player counts as not received.
			get { return reward == null || D.selfPlayer && D.selfPlayer.IsReceivedFriendsLevelReward(reward.level); }
		}

		[DataObservable]
		public bool isReceivableReward
		{
			get { return reward == null || D.selfPlayer && D.selfPlayer.CanReceiveFriendsLevelReward(reward.level); }
		}

		public void RefreshReward()
		{
			// Icons from the previous reward are destroyed before new ones are built.
			for (var i = 0; i < mUiItemList.Count; ++i)
			{
				if (mUiItemList[i])
					UIManager.Destroy(mUiItemList[i].gameObject);
			}

			mUiItemList.Clear();

			if (reward != null)
			{
				for (var i = 0; i < reward.rewards.Count; ++i)
				{
					if (!reward.rewards[i].isValid) continue;
					if (!reward.rewards[i].item.itemUse.inReward) continue;
					
					var uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemName, itemParent);
					if (uiItem)
					{
						uiItem.item = reward.rewards[i].item as Item;
						uiItem.itemCount = reward.rewards[i].itemCount;
						mUiItemList.Add(uiItem);
					}
				}
			}

			// Refreshes bindings such as isReceivedReward after the rebuild.
			this.UpdateData();
		}

		public void OnClickReceive()
		{
			if (reward == null) return;

			D.selfCharacter.ReceiveRewardFriendsList(reward.level);

			// Refreshes bindings so the row's received state updates after the claim.
			this.UpdateData();
		}
	}
}
