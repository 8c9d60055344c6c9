/*
 * A dialog that lists the reward tiers of a gold rank, with one cloned UIGoldRankReward row per
 * tier. Setting selectedGoldRankType looks up the rank through GoldRankManager, and setting
 * selectedGoldRank refreshes rewardScale and notifies the bound data. Setting rewards spawns rows
 * that use the current rewardScale, so the rank has to be chosen before rewards are assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
public class UIDlgGoldRankReward : DialogBase
{
	public UIGoldRankReward rewardTemplate;

	[System.NonSerialized, DataObservable]
	public int rewardScale = 1;

	[DataObservable]
	public GoldRankType selectedGoldRankType
	{
		get { return selectedGoldRank ? selectedGoldRank.goldRankType : GoldRankType.None; }
		set
		{
			// The type setter does nothing when the value is unchanged or no manager exists.
			if (selectedGoldRankType != value && ManagerBase<GoldRankManager>.instance)
			{
				selectedGoldRank = ManagerBase<GoldRankManager>.instance.GetGoldRank(value);
			}
		}
	}

	private GoldRank mSelectedGoldRank;

	[DataObservable]
	public GoldRank selectedGoldRank
	{
		get { return mSelectedGoldRank;  }
		set
		{
			if (this.CheckUpdateData("selectedGoldRank", ref mSelectedGoldRank, value))
			{
				// With no rank selected, rewards are shown unscaled.
				rewardScale = selectedGoldRank ? selectedGoldRank.rewardScale : 1;
				this.UpdateData("selectedGoldRankType", selectedGoldRankType);
				this.UpdateData("rewardScale", rewardScale);
			}
		}
	}

	private List<UIGoldRankReward> mRewardsList = new List<UIGoldRankReward>();

	private GoldRankManager.Rewards mRewards;
	public GoldRankManager.Rewards rewards
	{
		get { return mRewards; }
		set
		{
			if (this.CheckUpdateData(string.Empty, ref mRewards, value))
			{
				OnChangeRewards();
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		if (rewardTemplate)
		{
			// The template stays hidden so that only its clones show.
			rewardTemplate.gameObject.SetActive(false);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		for (int ii = 0; ii < mRewardsList.Count; ++ii)
		{
			UIManager.Destroy(mRewardsList[ii].gameObject);
		}
		mRewardsList.Clear();
	}

	public void ClearRewards()
	{
		for (int ii = 0; ii < mRewardsList.Count; ++ii)
		{
			UIManager.Destroy(mRewardsList[ii].gameObject);
		}
		mRewardsList.Clear();
	}

	protected virtual void OnChangeRewards()
	{
		for (int ii = 0; ii < rewards.rewardList.Count; ++ii)
		{
			var reward = rewards.rewardList[ii];
			var rewardItem = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UIGoldRankReward>(rewardTemplate, null, true);
			// The scale is set before reward is assigned, because the row multiplies item counts
			// only when its reward changes.
			rewardItem.rewardScale = rewardScale;
			rewardItem.gameObject.SetActive(true);
			// Each tier starts one past the previous tier's rank, which assumes rewardList is in
			// ascending rank order. For example, ranks 1, 3 and 10 give the labels "1", "2 ~ 3"
			// and "4 ~ 10".
			rewardItem.SetRewardRanks(ii == 0 ? 1 : rewards.rewardList[ii - 1].rank + 1, reward.rank);
			rewardItem.reward = reward;
			mRewardsList.Add(rewardItem);
		}
	}
}
}
