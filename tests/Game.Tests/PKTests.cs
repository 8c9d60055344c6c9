using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorneFen;
using NorneFen.Network;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;
using LoginManager = NorneFen.LoginManager;
using NetworkManager = NorneFen.Network.NetworkManager;

namespace Game.Tests
{
	/// <summary>
	/// The other players: those the server sends to the Dark Temple's PK floor, one attacked from
	/// the player list to its death, another's bag inspected, a friend's equipment; and the PK
	/// rules that decide who turns on whom.
	/// </summary>
	[Collection("Player")]
	public class PKTests : PlayerTest
	{
		public PKTests()
		{
			UnityEngine.Random.InitState(12);
			// The demo's local other players stay on for the rest of a run: this one starts anew.
			SceneSpawnManager.useLocalOtherPlayer = false;
		}

		/// <summary>Into the town with a named character, its tutorial skipped and the help closed.</summary>
		static void ToTown()
		{
			EnterTownPastTutorial();
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
		}

		/// <summary>From the town's scene list into the PK floor, where the other players come.</summary>
		static SceneSpawnManager ToPKFloor()
		{
			ToTown();
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 3F", "wait 200");
			Assert.Equal(new Guid(PK.FloorId), D.selfScene.templateId);
			return D.selfScene.spawnManager;
		}

		[Fact]
		public void AnOtherPlayerAttackedFromThePlayerListDiesAndTheKillIsShown()
		{
			SceneSpawnManager spawner = ToPKFloor();
			Assert.Equal(2, spawner.otherPlayers.Count);
			Assert.All(spawner.otherPlayers, player => Assert.StartsWith("AutoDummy_", player.character.characterName));
			Assert.Equal(2, UIPlayerList.instance.playerInfoList.Count);

			Play(20, "tap PlayerView(Clone)", "wait 5", "tap BtnAttackPlayer", "wait 5");

			TORRILIO.Character target = UIPlayerList.instance.selectedCharacter;
			Assert.Contains(target.playerController, spawner.otherPlayers);
			Assert.Same(target.actor, D.selfController.targetActor);
			Guid targetId = target.instanceId;
			target.pointContainer.HP = 20f;
			Assert.True(PlayUntil(() => target.status == CharacterStatus.Dead, 1800));
			CombatEvent kill = D.selfCharacter.combatHistory.lastCombatEvent;
			Assert.Equal(CombatResult.PK_Win, kill.result);
			Assert.Equal(targetId, kill.vsCharacterId);
			Assert.Same(kill, UIDlgEventKill.instance.pkEvent);
			Assert.Equal(PK.EventKill, UIDlgEventKill.instance.dialogType);
		}

		[Fact]
		public void AfterAHuntOnThePKFloorTheSceneListSelectsItWithItsPkTicketsAndFiveTradeForItsRewardsFewerAreRefused()
		{
			ToPKFloor();
			Play(20, "tap PlayerView(Clone)", "wait 5", "tap BtnAttackPlayer", "wait 5");
			TORRILIO.Character target = UIPlayerList.instance.selectedCharacter;
			target.pointContainer.HP = 20f;
			Assert.True(PlayUntil(() => target.status == CharacterStatus.Dead, 1800));

			// Back in town with an unknown item picked up, the tutorial's return step comes first: skipped.
			Play(600, "tap BtnTown", "wait 500");
			if (TutorialManager.instance.isPlayingTutorial)
				Play(60, "tap BtnSkip", "wait 30");
			Play(10, "tap BtnDarkTemple", "wait 5");
			Scene floor = (Scene)TORRILIO.SceneManager.instance.GetTemplate(new Guid(PK.FloorId));
			Assert.Same(floor, UIDlgSelectScene.instance.selectedScene);
			Assert.Equal("PK tickets 1/5", UIDlgSelectScene.instance.transform.Find("PkTickets").GetComponent<UnityEngine.UI.Text>().text);
			Func<int> helmets = () => D.selfCharacter.itemInventory.GetItemCount<TORRILIO.Item>(new Guid(Items.HelmetId));
			int before = helmets();

			// One kill's ticket is refused; with four more kills' they trade.
			Play(5, "tap BtnRewardPkTicket", "wait 1");
			Assert.Equal(before, helmets());
			D.selfCharacter.sceneData.AddPkTicket(floor, 4);
			Play(5, "tap BtnRewardPkTicket", "wait 1");
			Assert.Equal(0, D.selfCharacter.sceneData.GetPkTicket(floor));
			Assert.Equal(before + 3, helmets());
		}

		[Fact]
		public void AListedPlayersBagIsInspectedFromThePlayerList()
		{
			SceneSpawnManager spawner = ToPKFloor();
			Assert.True(PlayUntil(() => spawner.otherPlayers.All(player => player.character.huntingBag.occupiedSlots > 0), 2400));

			Play(40, "tap PlayerView(Clone)", "wait 5", "tap BtnInspectPlayer", "wait 5", "tap BtnHuntingBag", "wait 5");

			TORRILIO.Character inspected = UIPlayerList.instance.selectedCharacter;
			Assert.Contains(inspected.playerController, spawner.otherPlayers);
			UIDlgItemInventory dialog = Assert.IsType<UIDlgItemInventory>(DialogManager.instance.topDialog);
			Assert.Same(inspected, dialog.character);
			Assert.Equal(ItemBagType.HuntingBag, dialog.itemBagType);
			Assert.Equal(inspected.huntingBag.slots.Where(item => item).Select(item => item.templateName),
				dialog.transform.Find("Bag").GetComponentsInChildren<TORRILIO.UIItem>().Select(item => item.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text));
		}

		/// <summary>
		/// A server that knows a friend's character: it answers the friend's detail with the
		/// character's record before the detail itself, as a server sends what it holds.
		/// </summary>
		class FriendServer : ClientDummy
		{
			public TORRILIO.Character friend;

			public override string clientType { get { return "Friend"; } }

			protected override void _SendRequest(RequestPacket request)
			{
				if (request.packetData is SNSFriendDetailRequest)
				{
					ResponsePacket record = NetworkManager.instance.NewResponsePacket((byte)BasePacketType.TemplateInstance, (byte)BasePacketOp.Data, request);
					TInstanceResponse data = (TInstanceResponse)record.packetData;
					data.TemplateType = TORRILIO.CharacterManager.instance.networkBranchName;
					data.InstanceId = friend.instanceId;
					data.TemplateId = friend.templateId;
					record.packetId = request.packetId;
					record.isLastPacket = false;
					OnReceive(record);
				}
				base._SendRequest(request);
			}
		}

		[Fact]
		public void AFriendsEquipmentIsShownFromTheFriendList()
		{
			ToTown();
			Play(30, "tap BtnAccount", "tap Dummy/BtnLink", "wait 5", "tap BtnClose", "wait 5");
			LoginManager.instance.selfUser.AddSnsUser(TORRILIO.SNSManager.instance.GetPlatform("Dummy").localUser);
			LoginUser friendUser = LoginManager.instance.GetUser(Guid.NewGuid(), true);
			friendUser.userName = "Valkyrie";
			LoginManager.instance.selfUser.AddFriend(friendUser);
			FriendServer server = ConnectTo<FriendServer>();
			server.friend = (TORRILIO.Character)TORRILIO.CharacterManager.instance.CreateInstance(new Guid(Templates.HeroId), Guid.NewGuid());
			NorneFen.GDK.Item helmet = TORRILIO.ItemManager.instance.CreateInstance(new Guid(Items.HelmetId), Guid.NewGuid()), unequipped;
			server.friend.itemEquipments.EquipItem(EquipSlot.Head.ToString(), helmet, out unequipped);

			Play(40, "tap BtnFriends", "wait 10", "tap BtnDetail", "wait 10");

			UIDlgItemInventory dialog = Assert.IsType<UIDlgItemInventory>(DialogManager.instance.topDialog);
			Assert.Equal("Equipments", dialog.dialogType);
			Assert.Same(server.friend, dialog.character);
			Assert.Equal("Helmet", dialog.transform.Find("Equipments/Head").GetComponentInChildren<UnityEngine.UI.Text>().text);
		}

		/// <summary>Two players out of any scene, as the PK rules see them: no monsters, loot or PK around them.</summary>
		static PlayerController NewPlayer()
		{
			return ((TORRILIO.Character)TORRILIO.CharacterManager.instance.CreateInstance(new Guid(Templates.HeroId), Guid.NewGuid())).playerController;
		}

		[Fact]
		public void APlayerTurnsOnAnotherOnlyWithPotionsEnoughNotIgnoredAndARateOfOnePlusTheSelfsMaxPkRate()
		{
			ToTown();
			PKManager pk = PKManager.instance;
			PlayerController attacker = NewPlayer(), target = NewPlayer();
			attacker.basePkRate = 1f;

			// Without potions it never turns hostile, whatever its rate.
			Assert.Equal(0f, attacker.character.hpPotionRateValue);
			Assert.False(pk.IsAttackable(attacker, target));

			pk.maxHpPotionRateOnPK = 0f;
			Assert.Equal(1f, pk.CalcPkRate(attacker, target));
			Assert.True(pk.IsAttackable(attacker, target));

			PKManager.IgnoreTarget ignored = new PKManager.IgnoreTarget(attacker, target);
			pk.ignoreTargets.Add(ignored);
			Assert.False(pk.IsAttackable(attacker, target));
			pk.ignoreTargets.Remove(ignored);

			attacker.basePkRate = 0.99f;
			Assert.False(pk.IsAttackable(attacker, target));
			attacker.basePkRate = 1.5f;
			D.selfCharacter.factorContainer.MaxPKRate = 0.6f;
			Assert.False(pk.IsAttackable(attacker, target));
			D.selfCharacter.factorContainer.MaxPKRate = 0.5f;
			Assert.True(pk.IsAttackable(attacker, target));
		}

		[Fact]
		public void AKilledPlayerDropsTheScaledPartOfItsHuntedGoldAndKeepsTheRest()
		{
			ToTown();
			// The killer's scene is a normal dungeon, whose scaler takes three quarters of a
			// player's gold off its drop.
			D.selfScene.sceneOptions.isNormalDungeon = true;
			TORRILIO.SceneManager.instance.dropRateScalerList.Add(new TORRILIO.SceneManager.DropRateScaler { playerGoldScale = 0.25f });
			TORRILIO.Character loser = NewPlayer().character;
			// Its hunting bag holds the gold it picked up, not the character's balance.
			loser.huntingBag.filterList.RemoveAll(filter => filter is ItemBagFilterCurrency);
			NorneFen.GDK.Item gold = TORRILIO.ItemManager.instance.CreateInstance(new Guid(Shop.GoldId), Guid.NewGuid());
			gold.itemCount = 100;
			Assert.True(loser.huntingBag.AddItem(gold));

			// A rate scale of 4 makes the drop sure.
			List<TORRILIO.Item> dropped = loser.playerController.SpawnDropItems(D.selfCharacter, 4f);

			Assert.Equal(25, dropped.Single().itemCount);
			Assert.Equal(75, loser.huntingBag.GetItemCount<TORRILIO.Item>(new Guid(Shop.GoldId)));
		}

		[Fact]
		public void ThePkRateIsTheAttackersBasePlusTheTargetsFightsAndIsOneInAFullAgroScene()
		{
			ToTown();
			PKManager pk = PKManager.instance;
			PlayerController attacker = NewPlayer(), target = NewPlayer(), third = NewPlayer();
			attacker.basePkRate = 0.5f;
			Assert.Equal(0.5f, pk.CalcPkRate(attacker, target), 3);

			// Each PK the target is in adds to its rate, refreshed once a second.
			target.AddPKTarget(third, true);
			Assert.Equal(0.5f, pk.CalcPkRate(attacker, target), 3);
			Play(70, "wait 70");
			Assert.Equal(0.5f + pk.pkRatePerPk, pk.CalcPkRate(attacker, target), 3);

			// In a full-agro scene every player is a target.
			TORRILIO.SceneManager.instance.sceneMode = SceneMode.PKTest;
			Assert.Equal(1f, pk.CalcPkRate(D.selfController, target));
			TORRILIO.SceneManager.instance.sceneMode = SceneMode.Normal;
			Assert.Equal(D.selfController.basePkRate + pk.pkRatePerPk, pk.CalcPkRate(D.selfController, target), 3);
		}
	}
}
