/*
 * Shows one reward tier: the rank-range label and one UIItem per valid item in the tier's reward,
 * with counts multiplied by rewardScale. Assigning reward clears and rebuilds the items.
 * rewardScale is read only at that moment, so it must be set before reward is assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
public class UIGoldRankReward : DataContainer
{
	private GoldRankManager.Reward mReward;

	public GoldRankManager.Reward reward
	{
		get { return mReward; }
		set
		{
			if (this.CheckUpdateData(string.Empty, ref mReward, value))
			{
				OnChangeReward();
			}
		}
	}

	[DataObservable]
	public string rewardRanks;

	public string uiItemTemplate;
	public Transform uiItemParent;

	[System.NonSerialized]
	public int rewardScale = 1;

	private List<UIItem> mUiItemList = new List<UIItem>();

	protected virtual void OnDestroy()
	{
		for (int ii = 0; ii < mUiItemList.Count; ++ii)
		{
			UIManager.Destroy(mUiItemList[ii].gameObject);
		}
		mUiItemList.Clear();
	}

	public void ClearItems()
	{
		for (int ii = 0; ii < mUiItemList.Count; ++ii)
		{
			UIManager.Destroy(mUiItemList[ii].gameObject);
		}
		mUiItemList.Clear();
	}

	public void SetRewardRanks(int startRank, int endRank)
	{
		// A tier covering a single rank shows just that number.
		if (startRank == endRank)
		{
			rewardRanks = startRank.ToString();
		}
		else
		{
			rewardRanks = string.Format("{0} ~ {1}", startRank, endRank);
		}

		this.UpdateData("rewardRanks", rewardRanks);
	}

	protected virtual void OnChangeReward()
	{
		ClearItems();

		// A null reward leaves the row with no items.
		if (reward == null)
			return;

		for (int ii = 0; ii < reward.itemList.itemList.Count; ++ii)
		{
			var itemRef = reward.itemList.itemList[ii];

			if (!itemRef.isValid)
			{
				continue;
			}

			UIItem uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemTemplate, uiItemParent);
			// Clearing ignoreLayout lets the parent's layout position each spawned item.
			if (uiItem.layoutElement)
			{
				uiItem.layoutElement.ignoreLayout = false;
			}
			uiItem.item = itemRef.item as Item;
			// For example, a count of 100 with rewardScale 2 shows 200.
			uiItem.itemCount = itemRef.itemCount * rewardScale;
			mUiItemList.Add(uiItem);
		}
	}
}
}
