/*
 * A grid row for one gold-rank position, filled when the grid initializes it and emptied when it
 * is released. InitItem reads the rank entry at pagedIndex and the reward for rank pagedIndex + 1
 * in the player's gold-rank scene, scaled by the current gold rank's rewardScale, and spawns one
 * UIItem per reward item. ReleaseItem destroys those UIItems so a reused row starts empty.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.Grid;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
public class UIGoldRankListItem : GridItem
{
	public UIGoldRankList rankList { get { return this.grid as UIGoldRankList; } }

	[DataObservable]
	public GoldRankManager.RankItem rankItem;

	public Transform rewardItemParent;
	public string rewardItemTemplate = "Item.GoldRank";

	private List<UIItem> mRewardItems = new List<UIItem>();

	protected override void InitItem()
	{
		base.InitItem();

		// Rewards are shown unscaled when there is no manager or current gold rank.
		var rewardScale = ManagerBase<GoldRankManager>.instance && ManagerBase<GoldRankManager>.instance.currentGoldRank ?
						  ManagerBase<GoldRankManager>.instance.currentGoldRank.rewardScale : 1;
		// pagedIndex is zero-based and ranks are one-based, so row 0 shows the rewards for rank 1.
		var itemList = ManagerBase<GoldRankManager>.instance.GetReward(D.selfCharacter.goldRankSceneId, pagedIndex + 1, rewardScale);
		rankItem = ManagerBase<GoldRankManager>.instance.GetRankItem(pagedIndex);

		for (int ii = 0; itemList != null && ii < itemList.Count; ++ii)
		{
			UIItem uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(rewardItemTemplate, rewardItemParent);
			if (uiItem)
			{
				uiItem.item = itemList[ii].item as Item;
				uiItem.itemCount = itemList[ii].itemCount;
				mRewardItems.Add(uiItem);
			}
		}

		// This pushes the newly set rankItem to its bindings.
		this.UpdateData();
	}

	protected override void ReleaseItem()
	{
		base.ReleaseItem();

		for (int ii = 0; ii < mRewardItems.Count; ++ii)
		{
			UIManager.Destroy(mRewardItems[ii].gameObject);
		}
		mRewardItems.Clear();

		// The row is reset to an empty entry so that a reused row does not show the old rank data.
		rankItem = new GoldRankManager.RankItem();
	}
}
}
