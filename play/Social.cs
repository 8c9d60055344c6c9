// The social parts of the manager root and their dialogs: the SNS platforms (a dummy account where
// no store's sign-in exists, and Google Play Games, whose stand-in answers not signed in), the
// account dialog that links them, the friend list with its rewards by friends' levels, mail, chat
// and the leaderboard.
using NorneFen;
using NorneFen.SNS;
using NorneFen.UI;
using UnityEngine;
using UnityEngine.UI;
using static Play.Content;

namespace Play
{
	public static class Social
	{
		public const string Account = "Account";
		public const string AuthenticateSNS = "AuthenticateSNS";
		public const string Friends = "SNSFriends";
		public const string FriendsRewards = "SNSFriendsRewards";

		static readonly string[,] sEnglish =
		{
			{ "Dialog/Account/Title", "Account" },
			{ "Dialog/Account/LoggedIn", "Signed in: " },
			{ "Dialog/Account/Linked", "Linked: " },
			{ "Dialog/AuthenticateSNS/Title", "Account already linked" },
			{ "Dialog/AuthenticateSNS/Content", "This account plays another character. Type LINK to play it here." },
			{ "Dialog/AuthenticateSNS/Word", "link" },
			{ "Dialog/AuthenticateSNS/Incorrect", "The word does not match" },
			{ "Dialog/AuthenticateSNS/NotConfirmed", "Type the word first" },
			{ "Popup/Message/SNS/AuthFailed", "Linking failed ({0}: {1})" },
			{ "Dialog/Friends/Title", "Friends" },
			{ "Dialog/Friends/Level", "Level" },
			{ "Dialog/Friends/Connected", "Account linked: " },
			{ "Dialog/Friends/FriendsLevel", "Friends' levels: " },
			{ "Dialog/Friends/Rewards", "Rewards to receive: " },
			{ "Dialog/FriendsRewards/Title", "Rewards of the friends' levels" },
			{ "Dialog/FriendsRewards/Level", "Friends' levels needed: " },
			{ "Dialog/FriendsRewards/Receivable", "Can receive: " },
			{ "Dialog/FriendsRewards/Received", "Received: " },
		};

		/// <summary>The SNS platforms under the SNS manager, and the dialogs that link them.</summary>
		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);

			TORRILIO.SNSManager sns = root.GetComponentInChildren<TORRILIO.SNSManager>();
			sns.authenticateLoginDialog = AuthenticateSNS;
			sns.authenticateFailedFormat = "Popup/Message/SNS/AuthFailed";
			sns.platformComponents.Add(Add<SNSDummy>(sns.gameObject));
			sns.platformComponents.Add(Add<SNSSocialPlatform>(sns.gameObject));
			sns.friendsRewards.Add(FriendsReward(10, Items.PotionId, 3));
			sns.friendsRewards.Add(FriendsReward(20, Items.HelmetId, 1));

			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewAccount());
			dialogs.dialogPrefabs.Add(NewAuthenticateSNS());
			dialogs.dialogPrefabs.Add(NewFriends(root.GetComponentInChildren<TORRILIO.DataProxy>()));
			dialogs.dialogPrefabs.Add(NewFriendsRewards());
		}

		/// <summary>The reward for a sum of the friends' levels.</summary>
		static TORRILIO.SNSManager.FriendsReward FriendsReward(int level, string itemId, int count)
		{
			TORRILIO.SNSManager.FriendsReward reward = new TORRILIO.SNSManager.FriendsReward { level = level };
			reward.rewards.itemList.Add(Items.Referer(itemId, count));
			return reward;
		}

		/// <summary>The buttons of the town's main layout that open the social dialogs.</summary>
		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnAccount").AddComponent<BtnOpenDialog>().dialogType = Account;
			Child(layout, "BtnFriends").AddComponent<BtnOpenDialog>().dialogType = Friends;
		}

		/// <summary>The account dialog: each platform's state, with its sign-in and link buttons.</summary>
		static TORRILIO.UIDlgCommon NewAccount()
		{
			TORRILIO.UIDlgCommon dialog = Dialogs.NewCommon<TORRILIO.UIDlgCommon>(Account);
			Localized(dialog.textTitle, "Dialog/Account/Title");
			Platform(dialog.gameObject, "Dummy");
			Platform(dialog.gameObject, "GooglePlayGames");
			return dialog;
		}

		static void Platform(GameObject parent, string platformName)
		{
			UISNSPlatform platform = Child(parent, platformName).AddComponent<UISNSPlatform>();
			platform.platformName = platformName;
			Text(platform.gameObject, "Name", platformName);
			Bind(Text(platform.gameObject, "LoggedIn"), platform, "isLoggedIn").GetComponent<DataDisplayer>().prefixes.Add("Dialog/Account/LoggedIn");
			Bind(Text(platform.gameObject, "Linked"), platform, "snsPlatform.isAuthenticated").GetComponent<DataDisplayer>().prefixes.Add("Dialog/Account/Linked");
			Button(platform.gameObject, "BtnLink", platform, "Authenticate");
			Button(platform.gameObject, "BtnLogout", platform, "Logout");
		}

		/// <summary>The confirmation that plays the character the account is already linked to.</summary>
		static UIDlgAuthenticateSNS NewAuthenticateSNS()
		{
			UIDlgAuthenticateSNS dialog = Dialogs.NewCommon<UIDlgAuthenticateSNS>(AuthenticateSNS);
			Localized(dialog.textTitle, "Dialog/AuthenticateSNS/Title");
			Localized(dialog.textContent, "Dialog/AuthenticateSNS/Content");
			dialog.confirmText = "Dialog/AuthenticateSNS/Word";
			dialog.incorrectInputConfirm = "Dialog/AuthenticateSNS/Incorrect";
			dialog.notConfirmed = "Dialog/AuthenticateSNS/NotConfirmed";
			Bind(Text(dialog.gameObject, "Connected"), dialog, "connectedDescription");
			dialog.inputField = Child(dialog.gameObject, "InputField").AddComponent<InputField>();
			Button(dialog.gameObject, "BtnConfirm", dialog, "OnClickConfirm");
			Button(dialog.gameObject, "BtnOK", dialog, "OnClickOK");
			Button(dialog.gameObject, "BtnCancel", dialog, "OnClickCancel");
			return dialog;
		}

		/// <summary>
		/// The friend list of the self user, sorted by the friends' levels, with the sum of their
		/// levels and the count of the rewards it reached.
		/// </summary>
		static UIDlgSNSFriendList NewFriends(TORRILIO.DataProxy proxy)
		{
			UIDlgSNSFriendList dialog = Dialogs.NewCommon<UIDlgSNSFriendList>(Friends);
			Localized(dialog.textTitle, "Dialog/Friends/Title");
			dialog.sortDescend = true;
			dialog.customDataList.Add(new UIDlgSNSFriendList.CustomData { customDataName = "Level", labelName = "Dialog/Friends/Level" });
			dialog.tabButtonTemplate = Child(dialog.gameObject, "Tab").AddComponent<ButtonBase>();
			Bind(Text(dialog.tabButtonTemplate.gameObject, "Label"), dialog.tabButtonTemplate, "buttonName").GetComponent<DataDisplayer>().displayType = DataDisplayer.DisplayType.Localized;
			Bind(Text(dialog.gameObject, "Connected"), dialog, "isSNSConnected").GetComponent<DataDisplayer>().prefixes.Add("Dialog/Friends/Connected");
			Bind(Text(dialog.gameObject, "FriendsLevel"), proxy, "selfPlayer.friendsLevel").GetComponent<DataDisplayer>().prefixes.Add("Dialog/Friends/FriendsLevel");
			Bind(Text(dialog.gameObject, "Rewards"), proxy, "selfPlayer.friendsRewardCount").GetComponent<DataDisplayer>().prefixes.Add("Dialog/Friends/Rewards");
			dialog.uiFriendList = Child(dialog.gameObject, "FriendList").AddComponent<UISNSFriendList>();
			UISNSFriendListItem friend = List<TORRILIO.UISNSFriendListItem>(dialog.uiFriendList, "Friend");
			Bind(Text(friend.gameObject, "Name"), friend, "snsFriend.userName");
			Button(friend.gameObject, "BtnDetail", friend, "OnClickDetail");
			Bind(Text(friend.gameObject, "Level"), friend, "customDataValue");
			Child(dialog.gameObject, "BtnRewards").AddComponent<BtnOpenDialog>().dialogType = FriendsRewards;
			return dialog;
		}

		/// <summary>The rewards of the friends' levels: a row for each, with the level it needs, its items and its receive.</summary>
		static TORRILIO.UIDlgSNSFriendsRewards NewFriendsRewards()
		{
			TORRILIO.UIDlgSNSFriendsRewards dialog = Layer<TORRILIO.UIDlgSNSFriendsRewards>(null, "Dlg" + FriendsRewards);
			dialog.dialogType = FriendsRewards;
			Localized(Text(dialog.gameObject, "Title"), "Dialog/FriendsRewards/Title");
			Button(dialog.gameObject, "BtnClose", dialog, "CloseDialog");
			TORRILIO.UISNSFriendsReward row = Child(dialog.gameObject, "Reward").AddComponent<TORRILIO.UISNSFriendsReward>();
			Bind(Text(row.gameObject, "Level"), row, "reward.level").GetComponent<DataDisplayer>().prefixes.Add("Dialog/FriendsRewards/Level");
			Bind(Text(row.gameObject, "Receivable"), row, "isReceivableReward").GetComponent<DataDisplayer>().prefixes.Add("Dialog/FriendsRewards/Receivable");
			Bind(Text(row.gameObject, "Received"), row, "isReceivedReward").GetComponent<DataDisplayer>().prefixes.Add("Dialog/FriendsRewards/Received");
			row.itemParent = Child(row.gameObject, "Items").transform;
			row.uiItemName = Events.RewardItemView;
			Button(row.gameObject, "BtnReceive", row, "OnClickReceive");
			dialog.friendsReward = row;
			return dialog;
		}

		/// <summary>A text that shows the key's text in the current language.</summary>
		public static Text Localized(Text text, string key)
		{
			text.text = key;
			text.gameObject.AddComponent<LocalizedText>();
			return text;
		}
	}
}
