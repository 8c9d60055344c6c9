/*
 * Drives the game through its town with scripted taps, typing and waits, and then checks the state
 * that the social features leave behind: SNS account links, popup dialogs, the tutorial steps,
 * mail, chat channels, friends' rewards and the gold rank tournament. Each fact starts from
 * EnterTown, either directly or through a helper built on it such as ToSinkRuins or
 * StartTheHuntingTournament. Results are read from the managers' singleton instances and from the
 * self objects under D. PlayUntil returns whether its condition held within the budget, which is
 * why its result is asserted. Two nested dummy servers, installed by ConnectTo, change how chosen
 * requests are answered, so the already-linked and error paths can be reached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
using DataProxy = TORRILIO.DataProxy;

namespace Game.Tests
{
	/// <summary>
	/// The social jobs, the mail, the gold rank, the tutorial and the popup events, played from
	/// the town with the player's input.
	/// </summary>
	[Collection("Player")]
	public class SocialTests : PlayerTest
	{
		public SocialTests()
		{
			// A fixed seed before each fact makes fights, drops and other random outcomes repeat
			// from run to run.
			UnityEngine.Random.InitState(15);
		}

		/// <summary>The text that the object at the path under the top dialog shows.</summary>
		static string Shown(string path)
		{
			// The path is searched only under the top dialog's transform, so an object of the same
			// name in the scene or in another dialog is never matched. A missing object, or one
			// without a Text component, makes the call throw instead of returning text.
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
			/// <summary>
			/// A new Guid for each server, so the linked user is one that no earlier login in the
			/// run has used.
			/// </summary>
			public readonly Guid connectedUserId = Guid.NewGuid();
			/// <summary>
			/// Holds the packet type of every request in send order, duplicates included, so a fact
			/// can check that a given request was sent at all.
			/// </summary>
			public readonly List<Type> requests = new List<Type>();

			public override string clientType { get { return "LinkedAccount"; } }

			protected override void _SendRequest(RequestPacket request)
			{
				requests.Add(request.packetData.GetType());
				// Every request gets exactly one dummy response carrying its packet id and marked
				// as the last packet, so the caller's callback runs and the request is finished.
				ResponsePacket response = request.packetData.NewDummyResponse();
				response.packetId = request.packetId;
				response.isLastPacket = true;

				AuthenticateSNSResponse link = response.packetData as AuthenticateSNSResponse;
				// Only a link from a user other than connectedUserId is refused. Once the session
				// has switched to that user, the same link request gets the plain dummy answer.
				if (link != null && link.RequestUserId != connectedUserId)
				{
					link.AuthResult = AuthenticateSNSResult.AlreadyConnected;
					link.ConnectedUserId = connectedUserId;
					link.ConnectedDescription = "Valkyrie";
				}
				AuthenticateResponse login = response.packetData as AuthenticateResponse;
				// After the switch, the login and the user data for the connected user both list
				// the Dummy platform's local user, so the new session finds that account already
				// linked.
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
			// The Dummy link completes within its wait, but Google Play Games stays signed out, so
			// its row must read false and it must have no local user.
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
			LinkedAccountServer server = ConnectTo<LinkedAccountServer>();
			// Kept to prove that the first, mistyped confirmation leaves the session on this same
			// user.
			Guid firstUserId = LoginManager.instance.selfUserId;

			// Typing lonk instead of LINK fails the confirmation, so the dialog stays open and
			// unconfirmed, still showing the other user's description.
			Play(60, "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "type InputField lonk", "tap BtnConfirm", "tap BtnOK", "wait 5");
			UIDlgAuthenticateSNS dialog = DialogManager.instance.topDialog as UIDlgAuthenticateSNS;
			Assert.NotNull(dialog);
			Assert.False(dialog.isConfirmed);
			Assert.Equal("Valkyrie", dialog.connectedDescription);
			Assert.Equal(firstUserId, LoginManager.instance.selfUserId);

			// The correct word confirms the switch, and the restart picks the server and logs in
			// as the other user. The 1200 budget covers the whole reload back to the town.
			Play(1200, "type InputField LINK", "tap BtnConfirm", "tap BtnOK", "tap BtnServer", "type InputField Valkyrie", "tap OK", "wait 120");

			Assert.Equal(server.connectedUserId, LoginManager.instance.selfUserId);
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
			Assert.True(Platform("Dummy").isAuthenticated);
			Assert.Same(LoginManager.instance.selfUser, Platform("Dummy").localUser.loginUser);
			// The request list shows that the new session sent its SNS info after the switch.
			Assert.Contains(typeof(UpdateSNSInfoRequest), server.requests);
		}

		[Fact]
		public void ASocialAccountThatTheServerDoesNotFindLinksNoUser()
		{
			EnterTown();
			// result starts at null and code at HANDLER, so both asserts fail unless the callback
			// really ran and overwrote them.
			FindUserResult? result = null;
			NetworkErrorCode code = NetworkErrorCode.HANDLER;
			FindSnsUserRequest.SendSns("Dummy", "nobody", null, (request, response) => { result = ((FindSnsUserResponse)response.packetData).FindResult; code = response.errorCode; });

			Assert.Equal(FindUserResult.NotFound, result);
			Assert.Equal(NetworkErrorCode.OK, code);
		}
		#endregion

		#region Popup events
		[Fact]
		public void HelpOpensOnItsPageAndALevelEarnedShowsTheLevelUp()
		{
			EnterTown();
			// Skipping the town step opens the help dialog on its hunting page.
			Play(30, "tap BtnSkip", "wait 5");
			UIDlgHelp help = DialogManager.instance.topDialog as UIDlgHelp;
			Assert.NotNull(help);
			Assert.Equal("Hunt monsters in the ruins: they drop gold and items.", Shown("PageHunting"));

			Play(10, "tap TabAuto", "wait 2");
			// Index 1 is the second tab, and switching to it hides the hunting page.
			Assert.Equal(1, help.toggleTabs.activeTabIndex);
			Assert.False(help.transform.Find("PageHunting").gameObject.activeSelf);

			// 100 experience at level 1 reaches level 2, and the popup is checked at once, without
			// any frame being played.
			D.selfCharacter.levelContainer.EXP += 100f;
			UIDlgEventLevelUp levelUp = DialogManager.instance.topDialog as UIDlgEventLevelUp;
			Assert.NotNull(levelUp);
			Assert.Equal(2, levelUp.level);
			Assert.Equal("Max HP\nMax MP\nAccuracy\nDamage\nDefense", levelUp.levelUpFactors);
			Play(200, "wait 200");
			// A destroyed Unity object compares as false, so this checks that the popup closed
			// itself during the 200 frames waited.
			Assert.False(levelUp);
		}

		[Fact]
		public void ALevelEarnedInTheRuinsFightsShowsTheLevelUp()
		{
			ToSinkRuins();
			// The skip ends the hunting step, so auto-play fights the ruins without the tutorial
			// in the way.
			Play(20, "tap BtnSkip", "wait 5", "tap BtnAuto", "wait 5");
			Assert.True(D.selfController.isPlayingAuto);

			// Ten slimes of ten experience each make the hundred of the first level.
			UIDlgEventLevelUp levelUp = null;
			// The assignment inside the lambda keeps the dialog that ended the wait, so it can be
			// checked afterwards.
			Assert.True(PlayUntil(() => levelUp = DialogManager.instance.topDialog as UIDlgEventLevelUp, 9000));
			Assert.Equal(2, levelUp.level);
			Assert.Equal(2, D.selfCharacter.levelContainer.Level);
			// At least ten, because auto-play may finish more slimes before the popup shows.
			Assert.True(D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.SlimeId)) >= 10);
		}

		[Fact]
		public void ExperienceEarnedAtTheMaxLevelKeepsTheLevelAndTheBarEmpty()
		{
			EnterTown();
			LevelContainer levels = D.selfCharacter.levelContainer;
			// One million experience moves the character to the max level in a single step.
			levels.EXP += 1000000f;
			Assert.Equal(D.selfCharacter.GetMaxLevel(), (int)levels.Level);

			levels.EXP += 10f;
			Assert.Equal(D.selfCharacter.GetMaxLevel(), (int)levels.Level);
			// At the max level, more experience leaves the level unchanged and the rate at 0.
			Assert.Equal(0f, levels.EXPRate);
		}
		#endregion

		#region Tutorial
		/// <summary>
		/// Taps each object once it shows, a few frames later, as a person reads before tapping:
		/// the tutorial counts a tap only once its line waits for one.
		/// </summary>
		static void Tap(params string[] names)
		{
			foreach (string name in names)
			{
				// The object's name is the assert message, so a timeout reports which object never
				// appeared.
				Assert.True(PlayUntil(() => GameObject.Find(name), 1200), name);
				Play(30, "wait 5", "tap " + name, "wait 24");
			}
		}

		static int Count(NorneFen.GDK.ItemBag bag, string id)
		{
			// The id string is parsed into a Guid, so a malformed id throws here rather than
			// counting zero.
			return bag.GetItemCount(new Guid(id));
		}

		/// <summary>The town step skipped and its help closed, then the town's portal into the Sink Ruins.</summary>
		static void ToSinkRuins()
		{
			EnterTown();
			// The close is addressed under DlgHelp(Clone), so only the help dialog's button is
			// tapped.
			Play(900, "tap BtnSkip", "tap DlgHelp(Clone)/BtnClose", "wait 10", "tap BtnSinkRuins", "wait 300");
			Assert.Equal(new Guid(global::Play.DungeonOffice.SinkRuinsId), D.selfScene.templateId);
			// Every caller of this helper relies on the hunting step being the current one.
			Assert.Same(TutorialManager.instance.stepHunting, TutorialManager.instance.currentStep);
		}

		[Fact]
		public void TheTownStepPlaysItsLessonsToTheSinkRuinsAndASecondRunGoesOnFromIt()
		{
			EnterTown();
			TutorialManager tutorial = TutorialManager.instance;
			Assert.Same(tutorial.stepChastel, tutorial.currentStep);
			Assert.Equal("Tyler", UIDlgTutorial.instance.speaker);
			// The right hand starts empty, so the later check proves that the town step's sword
			// was equipped.
			Assert.Null(D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand));

			// The bag: the sword, looked at and equipped.
			Tap("BtnNext", "BtnNext", "BtnInventory(Clone)", "BtnNext", "UIItem(Clone)(Clone)", "BtnEquip(Clone)");
			Assert.True(PlayUntil(() => D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand), 600));

			// The general store's potion and the armourer's helmet bought, then the portal into
			// the Sink Ruins, where the hunting step begins.
			Tap("GeneralStore(Clone)", "BtnNext", "BtnBuy(Clone)", "BtnClose(Clone)", "Armourer(Clone)", "BtnNext", "BtnBuy(Clone)", "BtnClose(Clone)", "BtnSinkRuins(Clone)");
			// Both conditions must hold: the step has moved on to hunting, and the tutorial dialog
			// exists again for that step.
			Assert.True(PlayUntil(() => tutorial.currentStep == tutorial.stepHunting && UIDlgTutorial.instance, 900));
			Assert.Equal(6, Count(D.selfCharacter.itemInventory, Items.PotionId));
			Assert.Equal(940ul, D.selfCharacter.gold);
			Assert.True(tutorial.stepChastel.isComplete);
			Assert.False(tutorial.stepChastel.isSkip);
			Assert.NotNull(D.selfCharacter.itemEquipments.GetItem(EquipSlot.Head));
			Assert.Equal(new Guid(global::Play.DungeonOffice.SinkRuinsId), D.selfScene.templateId);
			Assert.Same(tutorial.stepHunting, tutorial.currentStep);
			Assert.Equal("Jacob", UIDlgTutorial.instance.speaker);
			// After closing and a new player, the second EnterTown must find the town step still
			// complete, so no tutorial plays and no tutorial dialog exists.
			UnityPlayer.Close();

			NewPlayer();
			EnterTown();

			Assert.True(TutorialManager.instance.stepChastel.isComplete);
			Assert.False(TutorialManager.instance.isPlayingTutorial);
			Assert.Null(UIDlgTutorial.instance);
		}

		[Fact]
		public void ATutorialLineIsTypedOutToItsLastCharacter()
		{
			EnterTown();
			const string line = "Welcome to Chastel, adventurer. I am Tyler.";
			// The result is not asserted; if the budget runs out, the following Equal reports the
			// text that was actually reached.
			PlayUntil(() => UIDlgTutorial.instance.textDescription.text == line, 600);
			Assert.Equal(line, UIDlgTutorial.instance.textDescription.text);
		}

		[Fact]
		public void TheHuntingStepFightsTheFirstSlimeAndTheReturnIdentifiesItsDrop()
		{
			ToSinkRuins();
			TutorialManager tutorial = TutorialManager.instance;
			TORRILIO.SceneRes res = D.selfScene.sceneRes;
			// The hunting step opens with time stopped and the character untargetable; the skip
			// and completion facts check that both are undone.
			Assert.Equal(0f, Time.timeScale);
			Assert.True(D.selfCharacter.actor.unTargettable);

			// The walk to the mark, then auto-play against the first slime.
			Play(600, "tap BtnNext", "wait 200", "tap Ground", "wait 300");
			Assert.True(res.tutorialTargetZone.Contains(D.selfCharacter.position));
			Tap("BtnAuto(Clone)");
			Assert.True(D.selfController.isPlayingAuto);
			Assert.Equal(new Guid(Fighters.SlimeId), D.selfController.targetActor.character.templateId);

			// A potion drunk from the bag, then its lesson while time stands still.
			int potions = Count(D.selfCharacter.itemInventory, Items.PotionId);
			Tap("BtnInventory(Clone)");
			// Potion and BtnUse are tapped inside one Play, with short waits between them, rather
			// than through Tap.
			Play(300, "tap Potion", "wait 10", "tap BtnUse", "wait 10");
			Assert.Equal(potions - 1, Count(D.selfCharacter.itemInventory, Items.PotionId));
			Assert.Equal("Tutorial/Hunting/Potion/01", tutorial.stepHunting.currentDescription);
			Assert.Equal(0f, Time.timeScale);

			// The slime's drop, the unknown armour, picked up; then its lesson.
			Tap("BtnNext");
			Assert.True(PlayUntil(() => tutorial.stepHunting.currentDescription == "Tutorial/Hunting/Item/01", 2400));
			Tap("BtnNext");
			Assert.True(PlayUntil(() => !tutorial.isPlayingTutorial, 600));
			Assert.True(tutorial.stepHunting.isComplete);
			Assert.True(tutorial.stepHunting.isRewarded);
			// First is used rather than Single, because only the armour's presence and its unknown
			// state matter here.
			TORRILIO.Item armor = D.selfCharacter.huntingBag.slots.OfType<TORRILIO.Item>().First(item => item.templateId == new Guid(ItemCatalogue.ArmorId));
			Assert.True(armor.isUnknown);
			Assert.False(D.selfCharacter.actor.unTargettable);

			// Back in town, the return step identifies it for its price.
			ulong gold = D.selfCharacter.gold;
			// Both dialogs are closed by path before BtnTown, so each tap reaches the intended
			// dialog's button.
			Play(2000, "tap DlgItemDetail(Clone)/BtnClose", "wait 10", "tap DlgInventory(Clone)/BtnClose", "wait 10", "tap BtnTown", "wait 600");
			Assert.Same(tutorial.stepReturn, tutorial.currentStep);
			Tap("BtnInventory(Clone)", "UIItem(Clone)(Clone)", "BtnNext");
			Assert.False(armor.isUnknown);
			// Identifying costs 20, taken from the gold held before returning to town.
			Assert.Equal(gold - 20, D.selfCharacter.gold);
			Tap("BtnClose(Clone)");
			Assert.True(PlayUntil(() => tutorial.stepReturn.isComplete, 600));
			// Finishing the return step also closes the inventory dialog.
			Assert.Null(UIDlgItemInventory.instance);
		}

		[Fact]
		public void ASkippedHuntingStepGivesItsRewardAndOffersTheAutoSlotGuide()
		{
			ToSinkRuins();
			TutorialManager tutorial = TutorialManager.instance;

			Play(30, "tap BtnSkip", "wait 5");

			Assert.True(tutorial.stepHunting.isSkip);
			Assert.True(tutorial.stepHunting.isRewarded);
			// Single makes sure the skip's reward added the unknown armour exactly once.
			Assert.True(D.selfCharacter.huntingBag.slots.OfType<TORRILIO.Item>().Single(item => item.templateId == new Guid(ItemCatalogue.ArmorId)).isUnknown);
			// Unlike the step's start, the skip restores time scale 1 and makes the character
			// targetable again.
			Assert.Equal(1f, Time.timeScale);
			Assert.False(D.selfCharacter.actor.unTargettable);
			Assert.True(tutorial.tutorialAutoSlot.isPlaying);
			Assert.True(DataProxy.instance.showBarEditor);

			// The bar editor's close asks first: no keeps it open, yes ends the guide.
			Play(30, "tap BtnCloseBarEditor", "wait 5", "tap No", "wait 5");
			Assert.True(DataProxy.instance.showBarEditor);
			Assert.False(tutorial.tutorialAutoSlot.isComplete);
			Play(30, "tap BtnCloseBarEditor", "wait 5", "tap Yes", "wait 5");
			Assert.False(DataProxy.instance.showBarEditor);
			Assert.True(tutorial.tutorialAutoSlot.isComplete);
		}

		[Fact]
		public void ASkippedStepIsCompleteAndGivesTheWeaponBack()
		{
			EnterTown();
			// Two lines are read before the skip, so the step is skipped midway, before the sword
			// is equipped; the skip must still hand the weapon over.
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
		public void TheParcelInTheMailBoxIsReadAndReceivedIntoTheBagOnce()
		{
			EnterTown();
			Play(10, "tap BtnSkip", "wait 5");
			// Counted after the skip, so the mail's sword is the only change to the count.
			int swords = D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.SwordId));
			Play(30, "tap BtnMail", "wait 5", "tap BtnRead", "wait 5");
			TORRILIO.UIDlgMail read = DialogManager.instance.topDialog as TORRILIO.UIDlgMail;
			Assert.NotNull(read);
			Assert.Equal("Something to start your journey with.", read.textContent.text);
			Assert.Equal("Sword", Shown("Parcel/UIItem(Clone)/Name"));

			Play(10, "tap Receive", "wait 5");

			// Receiving adds exactly one sword, shows the reward dialog, empties the box and
			// destroys the read dialog.
			Assert.Equal(swords + 1, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.SwordId)));
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			Assert.Equal(0, D.selfMailBox.mailCount);
			Assert.False(read);

			// A refresh after receiving must not bring the received mail back.
			NorneFen.Mail.MailManager.instance.RefreshMailBox(D.selfCharacter);
			Play(10, "wait 10");
			Assert.Equal(0, D.selfMailBox.mailCount);
		}
		#endregion

		#region Chat
		[Fact]
		public void AChatMessageSentIsListedInTheTownsChat()
		{
			EnterTown();
			Play(30, "type ChatText Hello town", "tap BtnSend", "wait 5");

			// Channel 0 is where the chat field's message is expected, and the console shows it as
			// its message entry.
			Assert.Equal(new[] { "Hello town" }, NorneFen.GDK.ChatManager.instance.GetChannel(0).messageList);
			Assert.Equal("Hello town", GameObject.Find("MainLayout/ChatConsole/Message(Clone)").GetComponent<UnityEngine.UI.Text>().text);
		}

		[Fact]
		public void AChatMessageSentOnACreatedChannelIsListedInThatChannelOnly()
		{
			EnterTown();
			NorneFen.GDK.ChatManager chat = NorneFen.GDK.ChatManager.instance;
			chat.CreateChannel("World", 7, "Guild");
			// The message goes straight into channel 7, not through the chat field, so the check
			// can show that it stays out of channel 0.
			chat.OnInputChatMessage(7, D.selfPlayer.userId, "Heroine", "Hello guild");
			Play(5, "wait 5");

			Assert.Equal(new[] { "Hello guild" }, chat.GetChannel(7).messageList);
			Assert.Empty(chat.GetChannel(0).messageList);
		}

		/// <summary>A channel that lists its members as they enter and leave.</summary>
		class MemberChannel : NorneFen.GDK.ChatChannel
		{
			/// <summary>
			/// Public so a fact can read the members that the overrides below keep.
			/// </summary>
			public List<Guid> members = new List<Guid>();

			protected override void OnEnterMember(Guid userId, string userName) { members.Add(userId); }
			protected override void OnLeaveMember(Guid userId, string userName) { members.Remove(userId); }
		}

		[Fact]
		public void AUserWhoLeavesAChannelIsNoLongerItsMember()
		{
			EnterTown();
			NorneFen.GDK.ChatManager chat = NorneFen.GDK.ChatManager.instance;
			// The Party type must be in channelTypeList before CreateChannel is called. The cast
			// below throws unless the created channel is a MemberChannel.
			MemberChannel party = new GameObject("Party").AddComponent<MemberChannel>();
			party.channelType = "Party";
			chat.channelTypeList.Add(party);
			MemberChannel channel = (MemberChannel)chat.CreateChannel("Party", 8, "Party");
			// A message from the self user is what adds that user as a member.
			chat.OnInputChatMessage(8, D.selfPlayer.userId, "Heroine", "Hello party");
			Play(5, "wait 5");
			Assert.Equal(new[] { D.selfPlayer.userId }, channel.members);

			// Leaving channel 8 must call OnLeaveMember, which removes the user from the list.
			NorneFen.GDK.ChatLeaveRequest.Send(D.selfPlayer.userId, 8, string.Empty, true);
			Play(5, "wait 5");
			Assert.Empty(channel.members);
		}

		[Fact]
		public void AScoreIsSentToTheBoardNamed()
		{
			EnterTown();
			string board = null;
			// The callback sets board from the response, so a null board means no response
			// arrived.
			UpdateLeaderBoardRequest.Send("Gold", D.selfPlayer.userId, 10, null, DataAccessLevel.Private, (request, response) => board = ((UpdateLeaderBoardResponse)response.packetData).BoardName);

			Assert.Equal("Gold", board);
		}
		#endregion

		#region Friends
		/// <summary>Friends the server knows for the self user, with their characters' levels.</summary>
		static void AddFriends(params int[] levels)
		{
			LoginUser self = LoginManager.instance.selfUser;
			for (int i = 0; i < levels.Length; i++)
			{
				// A new Guid on each call, so calling this again adds new friends rather than the
				// same ones.
				LoginUser friend = LoginManager.instance.GetUser(Guid.NewGuid(), true);
				// The name carries the level, as in Friend60, which the friend-list fact compares
				// by.
				friend.userName = "Friend" + levels[i];
				// The level is stored as a string in the SNS custom data under the key Level.
				friend.SetSnsCustomData("Level", levels[i].ToString());
				self.AddFriend(friend);
			}
		}

		[Fact]
		public void TheFriendListShowsTheFriendsByLevelAndTheRewardsReached()
		{
			EnterTown();
			Play(30, "tap BtnSkip", "wait 5", "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "tap BtnClose", "wait 5");
			// The Dummy platform's user is added to the self user directly, so the friend list
			// counts as SNS-connected.
			LoginManager.instance.selfUser.AddSnsUser(Platform("Dummy").localUser);
			AddFriends(8, 60);

			Play(30, "tap BtnFriends", "wait 10");

			UIDlgSNSFriendList dialog = DialogManager.instance.topDialog as UIDlgSNSFriendList;
			Assert.True(dialog.isSNSConnected);
			// Entries named vm are filtered out before comparing, and the friend at 60 lists
			// before the one at 8.
			Assert.Equal(new[] { "Friend60", "Friend8" }, dialog.uiFriendList.snsFriends.FindAll(u => u.userName != "vm").ConvertAll(u => u.userName));
			Assert.Equal("Friends' levels: 58", Shown("FriendsLevel"));
			Assert.Equal("Rewards to receive: 2", Shown("Rewards"));
		}

		/// <summary>A server that answers the first friend list it is asked for with an error.</summary>
		class FailingFriendsServer : ClientDummy
		{
			public int friendLists;

			public override string clientType { get { return "FailingFriends"; } }

			protected override void _SendRequest(RequestPacket request)
			{
				// The is check runs first, so friendLists only counts SNSFriendsRequest. The first
				// such request sees 0 and gets the error, and later ones, seeing 1 or more, get
				// the base answer.
				if (!(request.packetData is SNSFriendsRequest) || friendLists++ > 0)
				{
					base._SendRequest(request);
					return;
				}
				ResponsePacket response = request.packetData.NewDummyResponse();
				response.packetId = request.packetId;
				response.isLastPacket = true;
				// A response carrying an error code rather than a friend list.
				response.errorCode = NetworkErrorCode.TEST;
				OnReceive(response);
			}
		}

		[Fact]
		public void AFriendListAnsweredWithAnErrorStopsLoadingAndIsNotAskedAgain()
		{
			EnterTown();
			FailingFriendsServer server = ConnectTo<FailingFriendsServer>();

			Play(30, "tap BtnSkip", "wait 5", "tap BtnFriends", "wait 10");

			Assert.False(((UIDlgSNSFriendList)DialogManager.instance.topDialog).isLoading);
			// A count of 1 shows that the error was not followed by a second friend-list request
			// during the wait.
			Assert.Equal(1, server.friendLists);
		}

		[Fact]
		public void AFriendsRewardIsReceivedOnceAndOnlyWhenTheLevelsReachIt()
		{
			EnterTown();
			Play(10, "tap BtnSkip", "wait 5");
			AddFriends(4, 7);
			D.selfPlayer.RefreshFriendsLevel();
			// The levels add up: 4 + 7 = 11.
			Assert.Equal(11, D.selfPlayer.friendsLevel);
			int potions = D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.PotionId));

			// 20 is above 11 and is refused, 10 is reached and received, and a second claim for 10
			// is refused.
			Assert.False(D.selfCharacter.ReceiveRewardFriendsList(20));
			Assert.True(D.selfCharacter.ReceiveRewardFriendsList(10));
			Assert.False(D.selfCharacter.ReceiveRewardFriendsList(10));

			// The single claim that was received, the one for 10, added 3 potions.
			Assert.Equal(potions + 3, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.PotionId)));
			Assert.True(D.selfPlayer.IsReceivedFriendsLevelReward(10));
			Assert.Equal(0, D.selfPlayer.friendsRewardCount);
		}
		#endregion

		#region Gold rank
		/// <summary>The hunting tournament's detail, where the thrown help shows its page, then its start.</summary>
		static void StartTheHuntingTournament(string beforeStart)
		{
			EnterTown();
			// beforeStart runs between closing the first help and opening the gold rank. The
			// hot-time fact passes two commands in it, joined by a newline.
			Play(120, "tap BtnSkip", "wait 5", "tap DlgHelp(Clone)/BtnClose", "wait 5", beforeStart, "wait 5", "tap BtnGoldRank", "wait 5", "tap BtnHunting", "wait 40");
			Assert.True(GameObject.Find("DlgHelp(Clone)/PageGoldRank"));
			Assert.Equal("Can start: True", Shown("CanStart"));
			// The help that opens with the detail must be closed before BtnStart can be tapped.
			Play(60, "tap DlgHelp(Clone)/BtnClose", "wait 5", "tap BtnStart", "wait 40");
		}

		[Fact]
		public void TheHuntingTournamentStartsRanksAndGivesTheRewardOnceAtItsEnd()
		{
			StartTheHuntingTournament("wait 1");
			Assert.True(D.selfCharacter.isPlayingGoldRank);
			Assert.Equal(GoldRankType.Hunting, D.selfCharacter.goldRankType);
			Assert.Equal(new Guid(Hunting.Floor2Id), D.selfCharacter.goldRankSceneId);
			Assert.Equal(1, GoldRankManager.instance.myRank);
			// Any seconds are accepted, because some time passes after the start of the two-hour
			// window.
			Assert.Matches(@"^Time left: 01:59:\d\d$", Shown("LeftTime"));
			Assert.Equal("Reward to receive: False", Shown("HasReward"));
			// The first rank row's reward shows the helmet, matching GetReward for rank 1.
			Assert.Equal("Helmet", Shown("RankList/TORRILIO.UIGoldRankListItem (0,0)/Rewards/UIItem(Clone)/Name"));

			// The admin's switch ends the tournament as the rank list is refreshed.
			GoldRankManager.instance.CompleteRank();
			// hasReward is set when the refresh after CompleteRank arrives, and the rank at that
			// point must still be 1.
			Assert.True(PlayUntil(() => GoldRankManager.instance.hasReward, 1200));
			Assert.False(D.selfCharacter.isPlayingGoldRank);
			Assert.Equal(1, GoldRankManager.instance.myRank);
			Assert.Equal("Reward to receive: True", Shown("HasReward"));

			// Two receive taps: the first on the main screen, then the one in the gold-rank dialog
			// it opens.
			Play(30, "tap BtnReceive", "wait 5", "tap DlgGoldRank(Clone)/BtnReceive", "wait 5");
			Assert.Equal(1, D.selfCharacter.itemInventory.GetItemCount(new Guid(Items.HelmetId), true));
			// Receiving the reward clears the rank id and leaves no tournament to start.
			Assert.Equal(Guid.Empty, D.selfCharacter.goldRankId);
			Assert.False(GoldRankManager.instance.canStartGoldRank);
		}

		[Fact]
		public void ARankListWithoutTheCharacterLeavesItUnranked()
		{
			EnterTown();
			GoldRankManager ranks = GoldRankManager.instance;
			// A list containing the character's instance id ranks it first. A list holding only
			// another competitor gives rank 0, meaning unranked.
			ranks.RefreshCompetitors(GoldRankStartRequest.Competitors(D.selfCharacter.instanceId, "Heroine", 1, 100));
			Assert.Equal(1, ranks.myRank);

			ranks.RefreshCompetitors(GoldRankStartRequest.Competitors(Guid.NewGuid(), "Rival", 1, 100));
			Assert.Equal(0, ranks.myRank);
		}

		[Fact]
		public void TheTournamentDoesNotStartDuringAHotTime()
		{
			StartTheHuntingTournament("tap BtnHotTime\ntap Start");
			Assert.True(D.selfCharacter.isPlayingHotTime);
			Assert.Equal(Guid.Empty, D.selfCharacter.goldRankId);
			// The hot time started in beforeStart blocks the tournament, so no rank id is set and
			// a popup explains why.
			Assert.Equal("No tournament during a hot time", UnityEngine.Object.FindObjectOfType<PopupMessage>().message);
		}

		[Fact]
		public void TheRewardOfARankIsTheFirstTierThatReachesItTimesTheScale()
		{
			EnterTown();
			Guid scene = new Guid(Hunting.Floor2Id);
			GoldRankManager ranks = GoldRankManager.instance;

			// Worked cases: rank 1 gets the helmet. Ranks 2 and 3 share a tier worth 5, and rank
			// 10 gets 1. A scale of 2 doubles rank 2's 5 to 10. Rank 11, rank 0 and an unknown
			// scene have no reward.
			Assert.Equal(Items.HelmetId, ranks.GetReward(scene, 1, 1).itemList[0].templateId);
			Assert.Equal(5, ranks.GetReward(scene, 2, 1).itemList[0].itemCount);
			Assert.Equal(5, ranks.GetReward(scene, 3, 1).itemList[0].itemCount);
			Assert.Equal(1, ranks.GetReward(scene, 10, 1).itemList[0].itemCount);
			Assert.Equal(10, ranks.GetReward(scene, 2, 2).itemList[0].itemCount);
			Assert.Null(ranks.GetReward(scene, 11, 1));
			Assert.Null(ranks.GetReward(scene, 0, 1));
			Assert.Null(ranks.GetReward(Guid.NewGuid(), 1, 1));
		}
		#endregion
	}
}
