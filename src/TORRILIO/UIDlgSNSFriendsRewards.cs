/*
 * Friend-level reward dialog. Awake hides the template row, then Start clones one active row per
 * SNSManager reward entry and assigns its reward, which makes each row build its item icons.
 */
using System.Collections.Generic;
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using NorneFen.GDK;
using NorneFen.Util;

namespace TORRILIO
{
	public class UIDlgSNSFriendsRewards : DialogBase
	{
		public UISNSFriendsReward					friendsReward;

		private List<UISNSFriendsReward>			mRewardsList = new List<UISNSFriendsReward>();

		protected override void Awake()
		{
			base.Awake();

			// The template itself stays hidden, so only the clones are shown.
			if (friendsReward)
				friendsReward.gameObject.SetActive(false);
		}

		protected override void Start()
		{
			base.Start();

			for (var i = 0; i < SNSManager.instance.friendsRewards.Count; ++i)
			{
				var reward = SNSManager.instance.friendsRewards[i];
				var uiFriendsReward = Generic.Instantiate<UISNSFriendsReward>(friendsReward);
				uiFriendsReward.gameObject.SetActive(true);
				uiFriendsReward.reward = reward;

				mRewardsList.Add(uiFriendsReward);
			}
		}
	}
}
