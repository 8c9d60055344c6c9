using System;
using System.Collections.Generic;
using System.IO;
using NorneFen;
using NorneFen.Network;
using NorneFen.SNS;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;
using LoginManager = NorneFen.LoginManager;
using NetworkManager = NorneFen.Network.NetworkManager;
using EquipSlot = TORRILIO.EquipSlot;

namespace Game.Tests
{
	/// <summary>
	/// The social jobs, the mail, the gold rank, the tutorial and the popup events, played from
	/// the town with the player's input.
	/// </summary>
	[Collection("Player")]
	public class SocialTests : IDisposable
	{
		readonly string mDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-social-" + Guid.NewGuid());

		public SocialTests()
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load();
		}

		public void Dispose()
		{
			UnityPlayer.Reset();
			Directory.Delete(mDataPath, true);
		}

		static void Play(int frames, params string[] lines)
		{
			UnityPlayer.input = new StringReader(string.Join("\n", lines));
			UnityPlayer.Run(frames);
		}

		static void EnterTown()
		{
			Play(600, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120");
		}

		/// <summary>The text that the object at the path under the top dialog shows.</summary>
		static string Shown(string path)
		{
			return DialogManager.instance.topDialog.transform.Find(path).GetComponent<UnityEngine.UI.Text>().text;
		}

		static ISNSPlatformBase Platform(string snsType)
		{
			return TORRILIO.SNSManager.instance.GetPlatform(snsType);
		}

		#region SNS
		/// <summary>
		/// A server that has the dummy account linked to another user already: it answers the link
		/// with that user, and that user's login and data with the account.
		/// </summary>
		class LinkedAccountServer : ClientDummy
		{
			public readonly Guid connectedUserId = Guid.NewGuid();
			public readonly List<Type> requests = new List<Type>();

			public override string clientType { get { return "LinkedAccount"; } }

			protected override void _SendRequest(RequestPacket request)
			{
				requests.Add(request.packetData.GetType());
				ResponsePacket response = request.packetData.NewDummyResponse();
				response.packetId = request.packetId;
				response.isLastPacket = true;

				AuthenticateSNSResponse link = response.packetData as AuthenticateSNSResponse;
				if (link != null && link.RequestUserId != connectedUserId)
				{
					link.AuthResult = AuthenticateSNSResult.AlreadyConnected;
					link.ConnectedUserId = connectedUserId;
					link.ConnectedDescription = "Valkyrie";
				}
				AuthenticateResponse login = response.packetData as AuthenticateResponse;
				if (login != null && login.UserId == connectedUserId)
					login.SnsUsers.Add("Dummy", Platform("Dummy").localUser.id);
				UserDataResponse userData = response.packetData as UserDataResponse;
				if (userData != null && userData.UserId == connectedUserId)
					userData.SnsIds.Add(Platform("Dummy").localUser.id, "Dummy");
				OnReceive(response);
			}
		}

		[Fact]
		public void TheDummyAccountLinksAndGooglePlayGamesIsNotSignedIn()
		{
			EnterTown();
			Play(60, "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "tap GooglePlayGames/BtnLink", "wait 5");

			Assert.True(Platform("Dummy").isLoggedIn);
			Assert.True(Platform("Dummy").isAuthenticated);
			Assert.Equal("Linked: True", Shown("Dummy/Linked"));
			Assert.False(Platform("GooglePlayGames").isLoggedIn);
			Assert.Null(Platform("GooglePlayGames").localUser);
			Assert.Equal("Linked: False", Shown("GooglePlayGames/Linked"));
		}

		[Fact]
		public void AnAccountLinkedElsewherePlaysThatUserAfterTheConfirmedRestart()
		{
			EnterTown();
			NetworkManager network = NetworkManager.instance;
			LinkedAccountServer server = network.gameObject.AddComponent<LinkedAccountServer>();
			network.apis.Add(server);
			network.clientType = server.clientType;
			network.ConnectToServer();
			Guid firstUserId = LoginManager.instance.selfUserId;

			Play(60, "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "type InputField lonk", "tap BtnConfirm", "tap BtnOK", "wait 5");
			UIDlgAuthenticateSNS dialog = DialogManager.instance.topDialog as UIDlgAuthenticateSNS;
			Assert.NotNull(dialog);
			Assert.False(dialog.isConfirmed);
			Assert.Equal("Valkyrie", dialog.connectedDescription);
			Assert.Equal(firstUserId, LoginManager.instance.selfUserId);

			Play(1200, "type InputField LINK", "tap BtnConfirm", "tap BtnOK", "tap BtnServer", "type InputField Valkyrie", "tap OK", "wait 120");

			Assert.Equal(server.connectedUserId, LoginManager.instance.selfUserId);
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
			Assert.True(Platform("Dummy").isAuthenticated);
			Assert.Same(LoginManager.instance.selfUser, Platform("Dummy").localUser.loginUser);
			Assert.Contains(typeof(UpdateSNSInfoRequest), server.requests);
		}
		#endregion

		#region Popup events
		[Fact]
		public void HelpOpensOnItsPageAndALevelEarnedShowsTheLevelUp()
		{
			EnterTown();
			Play(30, "tap BtnSkip", "wait 5");
			UIDlgHelp help = DialogManager.instance.topDialog as UIDlgHelp;
			Assert.NotNull(help);
			Assert.Equal("Hunt monsters in the ruins: they drop gold and items.", Shown("PageHunting"));

			Play(10, "tap TabGoldRank", "wait 2");
			Assert.Equal(1, help.toggleTabs.activeTabIndex);
			Assert.False(help.transform.Find("PageHunting").gameObject.activeSelf);

			D.selfCharacter.levelContainer.EXP += 100f;
			UIDlgEventLevelUp levelUp = DialogManager.instance.topDialog as UIDlgEventLevelUp;
			Assert.NotNull(levelUp);
			Assert.Equal(2, levelUp.level);
			Assert.Equal("Max HP\nMax MP\nAccuracy\nDamage\nDefense", levelUp.levelUpFactors);
			Play(200, "wait 200");
			Assert.False(levelUp);
		}
		#endregion

		#region Tutorial
		static string[] NextLines(int count)
		{
			string[] lines = new string[count * 2];
			for (int i = 0; i < count; i++)
			{
				lines[i * 2] = "tap BtnNext";
				lines[i * 2 + 1] = "wait 30";
			}
			return lines;
		}

		[Fact]
		public void TheTownStepPlaysToItsEndAndASecondRunGoesOnFromIt()
		{
			EnterTown();
			TutorialManager tutorial = TutorialManager.instance;
			Assert.Same(tutorial.stepChastel, tutorial.currentStep);
			Assert.Equal("Tyler", UIDlgTutorial.instance.speaker);
			Assert.Null(D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand));

			Play(3000, NextLines(6));

			Assert.True(tutorial.stepChastel.isComplete);
			Assert.False(tutorial.isPlayingTutorial);
			Assert.NotNull(D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand));
			Assert.IsType<UIDlgHelp>(DialogManager.instance.topDialog);
			UnityPlayer.Close();

			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load();
			EnterTown();

			Assert.True(TutorialManager.instance.stepChastel.isComplete);
			Assert.False(TutorialManager.instance.isPlayingTutorial);
			Assert.Null(UIDlgTutorial.instance);
		}

		[Fact]
		public void ASkippedStepIsCompleteAndGivesTheWeaponBack()
		{
			EnterTown();
			Play(120, "tap BtnNext", "wait 30", "tap BtnNext", "wait 30", "tap BtnSkip", "wait 10");

			TutorialStep_Chastel step = TutorialManager.instance.stepChastel;
			Assert.True(step.isSkip);
			Assert.True(step.isComplete);
			Assert.False(TutorialManager.instance.isPlayingTutorial);
			Assert.NotNull(D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand));
			Assert.Null(UIDlgTutorial.instance);
		}
		#endregion

		#region Mail
		[Fact]
		public void TheParcelInTheMailBoxIsReadAndReceivedIntoTheBag()
		{
			EnterTown();
			Play(10, "tap BtnSkip", "wait 5");
			int swords = D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.SwordId));
			Play(30, "tap BtnMail", "wait 5", "tap BtnRead", "wait 5");
			TORRILIO.UIDlgMail read = DialogManager.instance.topDialog as TORRILIO.UIDlgMail;
			Assert.NotNull(read);
			Assert.Equal("Something to start your journey with.", read.textContent.text);
			Assert.Equal("Sword", Shown("Parcel/UIItem(Clone)/Name"));

			Play(10, "tap Receive", "wait 5");

			Assert.Equal(swords + 1, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.SwordId)));
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			Assert.Equal(0, D.selfMailBox.mailCount);
			Assert.False(read);
		}
		#endregion

		#region Chat
		[Fact]
		public void AChatMessageSentIsListedInTheTownsChat()
		{
			EnterTown();
			Play(30, "type ChatText Hello town", "tap BtnSend", "wait 5");

			Assert.Equal(new[] { "Hello town" }, NorneFen.GDK.ChatManager.instance.GetChannel(0).messageList);
			Assert.Equal("Hello town", GameObject.Find("MainLayout/ChatConsole/Message(Clone)").GetComponent<UnityEngine.UI.Text>().text);
		}
		#endregion

		#region Friends
		/// <summary>Friends the server knows for the self user, with their characters' levels.</summary>
		static void AddFriends(params int[] levels)
		{
			LoginUser self = LoginManager.instance.selfUser;
			for (int i = 0; i < levels.Length; i++)
			{
				LoginUser friend = LoginManager.instance.GetUser(Guid.NewGuid(), true);
				friend.userName = "Friend" + levels[i];
				friend.SetSnsCustomData("Level", levels[i].ToString());
				self.AddFriend(friend);
			}
		}

		[Fact]
		public void TheFriendListShowsTheFriendsByLevelAndTheRewardsReached()
		{
			EnterTown();
			Play(30, "tap BtnSkip", "wait 5", "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "tap BtnClose", "wait 5");
			LoginManager.instance.selfUser.AddSnsUser(Platform("Dummy").localUser);
			AddFriends(8, 60);

			Play(30, "tap BtnFriends", "wait 10");

			UIDlgSNSFriendList dialog = DialogManager.instance.topDialog as UIDlgSNSFriendList;
			Assert.True(dialog.isSNSConnected);
			Assert.Equal(new[] { "Friend60", "Friend8" }, dialog.uiFriendList.snsFriends.FindAll(u => u.userName != "vm").ConvertAll(u => u.userName));
			Assert.Equal("Friends' levels: 58", Shown("FriendsLevel"));
			Assert.Equal("Rewards to receive: 2", Shown("Rewards"));
		}

		[Fact]
		public void AFriendsRewardIsReceivedOnceAndOnlyWhenTheLevelsReachIt()
		{
			EnterTown();
			Play(10, "tap BtnSkip", "wait 5");
			AddFriends(4, 7);
			D.selfPlayer.RefreshFriendsLevel();
			Assert.Equal(11, D.selfPlayer.friendsLevel);
			int potions = D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.PotionId));

			Assert.False(D.selfCharacter.ReceiveRewardFriendsList(20));
			Assert.True(D.selfCharacter.ReceiveRewardFriendsList(10));
			Assert.False(D.selfCharacter.ReceiveRewardFriendsList(10));

			Assert.Equal(potions + 3, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.PotionId)));
			Assert.True(D.selfPlayer.IsReceivedFriendsLevelReward(10));
			Assert.Equal(0, D.selfPlayer.friendsRewardCount);
		}
		#endregion

		#region Gold rank
		[Fact]
		public void TheHuntingTournamentWaitsForTheCharactersTournamentScene()
		{
			EnterTown();
			Play(60, "tap BtnSkip", "wait 5", "tap BtnGoldRank", "wait 5", "tap BtnHunting", "wait 40", "tap BtnStart", "wait 5");

			UIDlgGoldRank detail = DialogManager.instance.topDialog as UIDlgGoldRank;
			Assert.True(detail.isDetailDialog);
			Assert.Equal(GoldRankType.Hunting, detail.selectedGoldRankType);
			Assert.Equal("Can join: False", Shown("CanJoin"));
			Assert.False(GoldRankManager.instance.canStartGoldRank);
			Assert.Equal(Guid.Empty, D.selfCharacter.goldRankId);
		}

		/// <summary>A tournament played in the town and over, as the server reports one.</summary>
		static TORRILIO.Scene PlayedTournament()
		{
			TORRILIO.Scene scene = TORRILIO.SceneManager.instance.GetTemplate(new Guid(Templates.TownId)) as TORRILIO.Scene;
			GoldRankManager.instance.rewardsList[0].sceneList.Add(scene);
			D.selfCharacter.goldRankSceneId = scene.templateId;
			D.selfCharacter.goldRankId = Guid.NewGuid();
			D.selfCharacter.goldRankType = GoldRankType.Hunting;
			D.selfCharacter.goldRankStartTime = Clock.UtcNow.AddDays(-1);
			return scene;
		}

		[Fact]
		public void TheRewardOfARankIsTheFirstTierThatReachesItTimesTheScale()
		{
			EnterTown();
			Guid scene = PlayedTournament().templateId;
			GoldRankManager ranks = GoldRankManager.instance;

			Assert.Equal(Items.HelmetId, ranks.GetReward(scene, 1, 1).itemList[0].templateId);
			Assert.Equal(5, ranks.GetReward(scene, 2, 1).itemList[0].itemCount);
			Assert.Equal(5, ranks.GetReward(scene, 3, 1).itemList[0].itemCount);
			Assert.Equal(1, ranks.GetReward(scene, 10, 1).itemList[0].itemCount);
			Assert.Equal(10, ranks.GetReward(scene, 2, 2).itemList[0].itemCount);
			Assert.Null(ranks.GetReward(scene, 11, 1));
			Assert.Null(ranks.GetReward(scene, 0, 1));
			Assert.Null(ranks.GetReward(Guid.NewGuid(), 1, 1));
		}

		[Fact]
		public void TheFirstRankReceivesItsRewardOnceTheTournamentIsOver()
		{
			EnterTown();
			Play(10, "tap BtnSkip", "wait 5");
			PlayedTournament();
			GoldRankManager.instance.RefreshCompetitors(new Dictionary<string, object>
			{
				{ Guid.NewGuid().ToString(), new Dictionary<string, string> { { "name", "Rival" }, { "gold", "50" } } },
				{ D.selfCharacter.instanceId.ToString(), new Dictionary<string, string> { { "name", "Heroine" }, { "gold", "120" } } },
			});
			Assert.Equal(1, GoldRankManager.instance.myRank);

			Assert.True(GoldRankManager.instance.ReceiveReward());

			Assert.Equal(1, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.HelmetId), true));
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			Assert.Equal(Guid.Empty, D.selfCharacter.goldRankId);
			Assert.Equal(0, GoldRankManager.instance.myRank);
			Assert.False(GoldRankManager.instance.ReceiveReward());
		}
		#endregion
	}
}
