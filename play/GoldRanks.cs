// The gold tournament: the rewards by rank, the tournament dialog (the ranking list, start,
// refresh, receive), the detail of one tournament (its countdown, whether it can start) and the
// town's button that opens it. A tournament is played in a hunting scene that the server gives
// the character: the rewards' scenes are the hunting scenes.
using NorneFen.Grid;
using NorneFen.UI;
using TORRILIO;
using UnityEngine;
using static Play.Content;

namespace Play
{
	public static class GoldRanks
	{
		public const string DialogType = "GoldRank";
		public const string DetailType = "Tournament.Detail";

		static readonly string[,] sEnglish =
		{
			{ "Dialog/GoldRank/Title", "Gold tournament" },
			{ "Dialog/GoldRank/CanJoin", "Can join: " },
			{ "Dialog/GoldRank/CanStart", "Can start: " },
			{ "Dialog/GoldRank/StartsIn", "Starts in: " },
			{ "Dialog/GoldRank/Scale", "Rewards x" },
			{ "Dialog/GoldRank/LeftTime", "Time left: " },
			{ "Dialog/GoldRank/HasReward", "Reward to receive: " },
			{ "Popup/Message/GoldRank/HotTime", "No tournament during a hot time" },
			{ "Popup/Message/HotTime/GoldRank", "No hot time during a tournament" },
		};

		public static void Add(GameObject root)
		{
			Localization.AddTexts(root, sEnglish);

			GoldRankManager manager = root.GetComponentInChildren<GoldRankManager>();
			GoldRankManager.Rewards rewards = new GoldRankManager.Rewards();
			// The tournament's scene: the Dark Temple's 2F, which drops currency.
			TORRILIO.Scene scene = Template(root.GetComponentInChildren<TORRILIO.SceneManager>(), Hunting.Floor2Id) as TORRILIO.Scene;
			scene.sceneOptions.dropCurrency = true;
			rewards.sceneList.Add(scene);
			rewards.rewardList.Add(Reward(1, Items.HelmetId, 1));
			rewards.rewardList.Add(Reward(3, Items.PotionId, 5));
			rewards.rewardList.Add(Reward(10, Items.PotionId, 1));
			manager.rewardsList.Add(rewards);

			DialogManager dialogs = root.GetComponentInChildren<DialogManager>();
			dialogs.dialogPrefabs.Add(NewGoldRank(manager));
			dialogs.dialogPrefabs.Add(NewDetail(manager));
		}

		public static void AddTownButtons(GameObject layout)
		{
			Child(layout, "BtnGoldRank").AddComponent<BtnOpenDialog>().dialogType = DialogType;
		}

		/// <summary>The reward of the ranks down to rank.</summary>
		static GoldRankManager.Reward Reward(int rank, string itemId, int count)
		{
			GoldRankManager.Reward reward = new GoldRankManager.Reward { rank = rank };
			reward.itemList.itemList.Add(Items.Referer(itemId, count));
			return reward;
		}

		static UIDlgGoldRank NewDialog(string type)
		{
			UIDlgGoldRank dialog = Layer<UIDlgGoldRank>(null, "Dlg" + type);
			dialog.dialogType = type;
			Button(dialog.gameObject, "BtnClose", dialog, "CloseDialog");
			return dialog;
		}

		/// <summary>
		/// The tournaments: the ranking list of the one played, its start, refresh and reward, and
		/// the buttons to each tournament's detail.
		/// </summary>
		static UIDlgGoldRank NewGoldRank(GoldRankManager manager)
		{
			UIDlgGoldRank dialog = NewDialog(DialogType);
			Social.Localized(Text(dialog.gameObject, "Title"), "Dialog/GoldRank/Title");
			Button(dialog.gameObject, "BtnHunting", dialog, "OnClickHuntingTournament");
			Button(dialog.gameObject, "BtnPK", dialog, "OnClickPKTournament");
			Button(dialog.gameObject, "BtnHuntingPK", dialog, "OnClickHuntingPKTournament");
			dialog.uiGoldRankList = Child(dialog.gameObject, "RankList").AddComponent<UIGoldRankList>();
			UIGoldRankListItem item = List<UIGoldRankListItem>(dialog.uiGoldRankList, "Rank");
			Bind(Text(item.gameObject, "Name"), item, "rankItem.characterName");
			Bind(Text(item.gameObject, "Gold"), item, "rankItem.goldString");
			item.rewardItemTemplate = ItemDialogs.ItemReward;
			item.rewardItemParent = Child(item.gameObject, "Rewards").transform;
			Bind(Text(dialog.gameObject, "LeftTime"), dialog, "selectedGoldRank.displayLeftTime").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/LeftTime");
			Bind(Text(dialog.gameObject, "HasReward"), manager, "hasReward").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/HasReward");
			Button(dialog.gameObject, "BtnRefresh", dialog.uiGoldRankList, "OnClickRefreshRank");
			Button(dialog.gameObject, "BtnReceive", manager, "ReceiveReward");
			return dialog;
		}

		/// <summary>One tournament: whether it can be joined and started, its countdown and reward scale.</summary>
		static UIDlgGoldRank NewDetail(GoldRankManager manager)
		{
			UIDlgGoldRank dialog = NewDialog(DetailType);
			dialog.isDetailDialog = true;
			Bind(Text(dialog.gameObject, "Type"), dialog, "selectedGoldRankType");
			Bind(Text(dialog.gameObject, "CanJoin"), dialog, "selectedGoldRank.canJoin").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/CanJoin");
			Bind(Text(dialog.gameObject, "CanStart"), dialog, "selectedGoldRank.canStartGoldRank").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/CanStart");
			Bind(Text(dialog.gameObject, "StartsIn"), dialog, "selectedGoldRank.leftStartTime").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/StartsIn");
			Bind(Text(dialog.gameObject, "Scale"), dialog, "selectedGoldRank.rewardScale").GetComponent<DataDisplayer>().prefixes.Add("Dialog/GoldRank/Scale");
			Button(dialog.gameObject, "BtnStart", manager, "StartGoldRank");
			return dialog;
		}
	}
}
