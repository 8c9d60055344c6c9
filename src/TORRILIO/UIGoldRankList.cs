/*
 * A scrolling grid of gold-rank entries that is rebuilt whenever GoldRankManager raises
 * onRefreshRanks. Start subscribes, asks for a forced refresh, and starts a loop that polls the
 * manager every half second while the player is in a gold rank and the list is built. OnDestroy
 * unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.Grid;

namespace TORRILIO
{
public class UIGoldRankList : Grid
{
	protected override void Start()
	{
		base.Start();

		// Subscribing before the forced refresh means a refresh that raises the event right away
		// still reaches this list.
		GoldRankManager.onRefreshRanks.Add(OnRefreshRanks);
		ManagerBase<GoldRankManager>.instance.RefreshRank(true);
		StartCoroutine(ProcessUpdateTime());
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		GoldRankManager.onRefreshRanks.Remove(OnRefreshRanks);
	}

	private IEnumerator ProcessUpdateTime()
	{
		while (true)
		{
			if (D.selfCharacter && ManagerBase<GoldRankManager>.instance &&
				D.selfCharacter.isPlayingGoldRank && listInitialized)
			{
				ManagerBase<GoldRankManager>.instance.RefreshRank(false);
				ManagerBase<GoldRankManager>.instance.UpdateRefresh();
			}

			// The loop runs until the component's coroutines stop.
			yield return new WaitForSeconds(0.5f);
		}
	}

	public void OnRefreshRanks()
	{
		bool needAdjustVisibleRange = false;
		// The camera position is saved so the scroll position can be restored after the rebuild.
		Vector3 lastPosition = mCameraTransform ? mCameraTransform.localPosition : Vector3.zero;
		if (mCameraTransform && listInitialized)
		{
			needAdjustVisibleRange = true;
			ClearList(false);
		}

		// With no entries, the list stays cleared and is not re-initialized.
		if (ManagerBase<GoldRankManager>.instance.rankItemCount == 0)
		{
			return;
		}

		SetupSize(ManagerBase<GoldRankManager>.instance.rankItemCount);
		InitList();

		// The position is restored only when an existing list was rebuilt, not on the first build.
		if (needAdjustVisibleRange)
			MoveToPosition(lastPosition, true);
	}

	public void OnClickRefreshRank()
	{
		ManagerBase<GoldRankManager>.instance.RefreshRank(false);
	}

	public void OnClickStartGoldRank()
	{
		ManagerBase<GoldRankManager>.instance.StartGoldRank();
	}

	public void OnClickReceiveReward()
	{
		ManagerBase<GoldRankManager>.instance.ReceiveReward();
	}

	public void ToTopRank()
	{
		MoveToItem(0, 0);
	}

	public void ToMyRank()
	{
		// myRank is one-based, so rank 1 scrolls to item 0.
		MoveToItem(ManagerBase<GoldRankManager>.instance.myRank - 1, 0);
	}
}
}
