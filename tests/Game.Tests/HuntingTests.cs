/*
 * Drives the hunting features end to end through PlayerTest's scripted input. Each test reaches
 * the town or the first floor with ToTown or ToHunting, runs taps, keys and waits for a given
 * number of frames with Play, and polls with PlayUntil before asserting on shared singletons such
 * as D, DialogManager, SceneManager, AutoManager and PKManager. All tests share that player state,
 * so the xUnit "Player" collection runs them one after another and the constructor reseeds
 * UnityEngine.Random for each. The last tests call the combat and PK calculators directly on
 * hand-built factor containers, so their arithmetic is checked without a scene.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The hunting jobs, played with the player's input from the town: the scene list and its
	/// portals, the fights, skills and potions, death, PK, auto-play and the combat history.
	/// </summary>
	[Collection("Player")]
	public class HuntingTests : PlayerTest
	{
		/// <summary>
		/// Each xUnit test gets a new instance, so this constructor runs before every test.
		/// </summary>
		public HuntingTests()
		{
			// A fixed seed makes spawns, drops and rolls follow the same sequence in every run;
			// tests that need a particular roll reseed later, such as 3 and 4 in the PK test.
			UnityEngine.Random.InitState(12);
		}

		/// <summary>Into the town with a named character, its tutorial skipped and the help closed.</summary>
		static void ToTown()
		{
			// The returned printed text is dropped here; only the town state matters to these
			// tests.
			EnterTownPastTutorial();
			// Every test that starts from town relies on the town logic having reached Play before
			// any tap is scripted.
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
		}

		/// <summary>From the town's scene list into the first floor.</summary>
		static void ToHunting()
		{
			ToTown();
			// The first argument is the frame count for the scripted lines; the 200-frame wait
			// covers the floor's load before the status check.
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");
			Assert.Equal(SceneLogicStatus.Play, GameLogic.instance.status);
		}

		/// <summary>
		/// Entering a floor spends one entrance ticket, and the town portal brings back the same
		/// character.
		/// </summary>
		[Fact]
		public void TheSceneListPortalsIntoTheHuntingSceneAndThePortalLeadsBackToTown()
		{
			ToTown();
			// The count before entry; the portal spends one ticket, checked below as tickets - 1.
			int tickets = D.selfCharacter.entranceTicketTimer.chargeCount;

			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");

			// The portal chose floor 1 and the scene logic reached Play with its monsters spawned.
			Assert.Equal(new Guid(Hunting.Floor1Id), D.selfScene.templateId);
			Assert.Equal(SceneLogicStatus.Play, GameLogic.instance.status);
			Assert.NotEmpty(D.selfScene.spawnManager.spawnedCharacters);
			Assert.Equal(tickets - 1, D.selfCharacter.entranceTicketTimer.chargeCount);

			// Returning to town needs a longer budget: 600 frames around a 500-frame wait for the
			// town's load.
			Play(600, "tap BtnTown", "wait 500");

			Assert.True(D.selfScene.sceneOptions.isTown);
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
			// The name is the one the town entry set, so the same character came back rather than
			// a new one.
			Assert.Equal("Heroine", D.selfCharacter.characterName);
		}

		/// <summary>
		/// Floor 2's level requirement is not met, so its entry is refused.
		/// </summary>
		[Fact]
		public void AFloorWhoseRequirementIsUnmetIsRefusedAndTheSelectionStaysOpen()
		{
			ToTown();

			// Only 30 frames are waited: enough for a scene change to have begun had the entry
			// been accepted.
			Play(100, "tap BtnDarkTemple", "tap Dark Temple 2F", "wait 30");

			// The refusal comes from the level requirement of floor 2's template, not from a lack
			// of tickets.
			Assert.False(((Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor2Id))).portalRequirements.isSatisfiedLevel);
			Assert.True(D.selfScene.sceneOptions.isTown);
			Assert.NotNull(UIDlgSelectScene.instance);
			// The dialog is still open with nothing selected, and the count of 5 shows no ticket
			// was spent.
			Assert.Null(UIDlgSelectScene.instance.selectedScene);
			Assert.Equal(5, D.selfCharacter.entranceTicketTimer.chargeCount);
		}

		[Fact]
		public void ASceneBehindADownloadIsDownloadedFromTheLocalBundlesRewardedOnceAndEntered()
		{
			ToTown();
			// Waits up to 100 frames for the bundle manager to initialize before the castle button
			// is tapped.
			Assert.True(PlayUntil(() => NorneFen.AssetBundleManager.instance.isInitialized, 100));
			// Kept to show that the castle's 100-gold reward is paid on the first entry only.
			ulong gold = D.selfCharacter.gold;

			Play(3, "tap BtnKingsCastle", "wait 1");
			UIDlgCommon ask = Assert.IsType<UIDlgCommon>(DialogManager.instance.topDialog);
			// The first tap asks before downloading, with the bundle's size in the text.
			Assert.Equal("This place needs a download of 26 B.", ask.textContent.text);

			// The manager loads one bundle at a time: the second is still on its way.
			Play(2, "tap OK", "tap BtnKingsCastle");
			// The second tap right after OK finds the download still running and shows the loading
			// dialog instead.
			Assert.IsType<UIDlgLoadingScene>(DialogManager.instance.topDialog);
			Play(5, "wait 5");
			// Five frames later the loading dialog is gone, so the download has finished.
			Assert.Null(UnityEngine.Object.FindObjectOfType<UIDlgLoadingScene>());

			Play(5, "tap BtnKingsCastle", "wait 1");
			// The tap after the download shows the reward and marks the castle as downloaded.
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			Assert.Equal(gold + 100, D.selfCharacter.gold);
			Scene castle = (Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.CastleId));
			Assert.True(D.selfCharacter.sceneData.IsDownloaded(castle));

			// The 100-frame wait lets the reward dialog go before the tap that actually enters the
			// castle.
			Play(400, "wait 100", "tap BtnKingsCastle", "wait 200");
			Assert.Equal(castle.templateId, D.selfScene.templateId);
			Assert.Equal(SceneLogicStatus.Play, GameLogic.instance.status);
			// Gold is still gold + 100 after entering, so the reward was not paid a second time.
			Assert.Equal(gold + 100, D.selfCharacter.gold);
		}

		[Fact]
		public void ATappedMonsterIsAttackedToItsDeathAndDropsItsItemsAndAutoPlayFindsTheNext()
		{
			ToHunting();
			// The tap toggles auto-play and it is off afterwards, so the fight below starts from
			// the player's own taps.
			Play(20, "tap BtnAuto", "wait 5");
			Assert.False(D.selfController.isPlayingAuto);

			Play(20, "tap Mover (Slime(Clone))", "wait 5", "tap BtnAttack", "wait 5");
			// The monster the tap picks: the slime, or one that stands before it on the ray.
			CharacterActor target = D.selfController.targetActor;
			Assert.True(target.character.isMonster);
			// A damage text beginning with "-" over the target shows that hits are landing; up to
			// 1200 frames are allowed.
			Assert.True(PlayUntil(() => target.uiObject && Array.Exists(target.uiObject.GetComponentsInChildren<UIDamage>(), damage => damage.text.text.StartsWith("-")), 1200));

			// Items carried before the kill; empty slots are skipped, and counts are summed across
			// stacks.
			int carried = D.selfCharacter.huntingBag.slots.Where(item => item).Sum(item => item.itemCount);
			Assert.True(PlayUntil(() => target.character.status == CharacterStatus.Dead, 1800));
			Assert.True(D.selfCharacter.huntingStats.GetKillCount(target.character.templateId) >= 1);
			Assert.True(D.selfCharacter.dungeonOffice.GetUpgradeData(new Guid(Hunting.Floor1Id)).monsterKill >= 1);
			// Either experience was gained or enough of it to level up, which may leave EXP at 0.
			Assert.True(D.selfCharacter.levelContainer.EXP > 0f || D.selfCharacter.levelContainer.Level > 1);
			// Its drop is picked up into the hunting bag once it has fallen.
			Assert.True(PlayUntil(() => D.selfCharacter.huntingBag.slots.Where(item => item).Sum(item => item.itemCount) > carried, 1200));

			// The kill count before auto-play resumes, so a higher one proves auto-play found and
			// killed another monster.
			int kills = D.selfCharacter.killedMonsterCount;
			Play(10, "tap BtnAuto");

			Assert.True(D.selfController.isPlayingAuto);
			Assert.True(PlayUntil(() => D.selfCharacter.killedMonsterCount > kills, 1800));
		}

		[Fact]
		public void AKilledCharacterRespawnsInTown()
		{
			ToHunting();
			Play(10, "tap BtnAuto");
			// With 1 HP any hit from the floor's monsters kills the character.
			D.selfCharacter.pointContainer.HP = 1f;

			Assert.True(PlayUntil(() => D.selfCharacter.status == CharacterStatus.Dead, 1800));

			// Each object is checked for presence first, because during the scene change the scene
			// or the town logic may not exist yet.
			Assert.True(PlayUntil(() => D.selfScene && D.selfScene.sceneOptions.isTown && TownLogic.instance && TownLogic.instance.status == SceneLogicStatus.Play, 1200));
			Assert.Equal(CharacterStatus.Normal, D.selfCharacter.status);
			// The respawn restores full HP as well as the Normal status.
			Assert.Equal(D.selfCharacter.pointContainer.MaxHP, D.selfCharacter.pointContainer.HP);
		}

		[Fact]
		public void TheBossKilledClearsTheFloorAndOffersTheNextOne()
		{
			ToHunting();
			// The floor starts with its timed boss already spawned and listed as spawned in the
			// timed spawn list.
			MonsterController boss = D.selfScene.spawnManager.GetSpawnedTimedBossMonster();
			Assert.NotNull(boss);
			Assert.True(UITimedSpawnList.instance.GetBossMonster().isSpawned);

			// The auto-teleport dialog appearing within 3600 frames is the sign the boss died and
			// the floor was cleared.
			Assert.True(PlayUntil(() => DialogManager.instance.topDialog is UIDlgAutoTeleport, 3600));
			// The timed spawn list counts down to the boss's next spawn.
			Play(70, "wait 70");
			UITimedSpawnMonster next = UITimedSpawnList.instance.GetBossMonster();
			Assert.False(next.isSpawned);
			// After 70 frames the boss's entry shows a countdown in its minutes-and-seconds text
			// that begins at 09.
			Assert.StartsWith("Next in 09:", next.transform.Find("Next").GetComponent<UnityEngine.UI.Text>().text);

			Assert.True(D.selfCharacter.sceneData.IsCleared(D.selfScene.template as Scene));
			// Tapping BtnMoveToNext leaves the same dialog on top, which the test asserts; moving
			// to town then works.
			Play(100, "tap BtnMoveToNext", "wait 60");
			Assert.IsType<UIDlgAutoTeleport>(DialogManager.instance.topDialog);

			Play(700, "tap BtnMoveToTown", "wait 600");
			Assert.True(D.selfScene.sceneOptions.isTown);
		}

		[Fact]
		public void BossPointsThatFillTheGaugeAreSavedWithTheGaugeFilled()
		{
			ToTown();
			Scene floor = (Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor1Id));
			bool justFilled;
			// Adding exactly the floor's maximum fills the gauge within this call, which is when
			// justFilled is set.
			D.selfCharacter.sceneData.AddBossPoint(floor, floor.maxBossPoint, out justFilled);

			Assert.True(justFilled);
			// The synced dictionary is keyed by the floor's id string; its bossPointFull entry is
			// 1, so the full gauge is part of the saved data.
			Assert.Equal(1, Convert.ToInt32(((System.Collections.Generic.Dictionary<string, object>)D.selfCharacter.sceneData.syncDict[Hunting.Floor1Id])["bossPointFull"]));
		}

		[Fact]
		public void OfTwoTimedBossesKilledMinutesApartTheSecondComesBackOnlyAfterItsOwnPeriod()
		{
			ToHunting();
			// Two boss slots: the live boss came back for the one killed 11 minutes ago; the one
			// killed 5 minutes ago is due in 5 more.
			TimedSpawnData timed = D.selfScene.spawnManager.timedSpawnList[0];
			// Two spawn slots, so each death time counts on its own instead of the latest death
			// resetting the whole timer.
			timed.spawnCount = 2;
			timed.deathTimes.AddRange(new[] { NorneFen.Clock.Now.AddMinutes(-11), NorneFen.Clock.Now.AddMinutes(-5) });
			// The next spawn time is recomputed from the added death times before any frame runs.
			timed.CalcNextSpawnTime();
			// Ten frames let the spawn manager act on the new times.
			Play(10);

			// Only the live boss exists, so the slot killed 5 minutes ago has not come back early.
			Assert.Single(timed.monsters);
			// The lower bound is a minute earlier than 5 because the clock moves during the played
			// frames.
			Assert.InRange(timed.nextSpawnTime, NorneFen.Clock.Now.AddMinutes(4), NorneFen.Clock.Now.AddMinutes(5));
		}

		[Fact]
		public void TheCombatHistoryListsTheDeathWithItsSceneAndKiller()
		{
			ToHunting();
			Play(10, "tap BtnAuto");
			D.selfCharacter.pointContainer.HP = 1f;
			Assert.True(PlayUntil(() => D.selfCharacter.status == CharacterStatus.Dead, 1800));
			// The death's event object is kept so the dialog's row can be checked to be this very
			// event.
			CombatEvent death = D.selfCharacter.combatHistory.lastCombatEvent;
			Assert.Equal(CombatResult.Dead, death.result);

			Play(20, "tap BtnCombatHistory", "wait 10");

			UIDlgCombatHistory dialog = Assert.IsType<UIDlgCombatHistory>(DialogManager.instance.topDialog);
			// The first history row is the one compared with the latest event.
			UICombatHistoryItem item = dialog.GetComponentInChildren<UICombatHistoryItem>();
			Assert.Same(death, item.combatEvent);
			Assert.Equal("Dead", item.transform.Find("Result").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Equal("Dark Temple 1F", item.transform.Find("Scene").GetComponent<UnityEngine.UI.Text>().text);
			// The killer may be any of the floor's monsters, so any of their names is accepted.
			Assert.Contains(item.transform.Find("Opponent").GetComponent<UnityEngine.UI.Text>().text, new[] { "Slime", "Goblin", "Boss" });
		}

		[Fact]
		public void TheMonsterInfoOfTheSceneSelectionShowsAMonstersDropsAndKills()
		{
			ToHunting();
			// Up to 3600 frames are given for at least one goblin kill, which the info dialog must
			// then report.
			Assert.True(PlayUntil(() => D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.GoblinId)) > 0, 3600));
			// The count is read before leaving, so it must equal the text shown later in town.
			int kills = D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.GoblinId));
			Play(600, "tap BtnTown", "wait 500");

			// The monster info is reached through the scene selection: floor list, info button,
			// then the goblin's entry.
			Play(100, "tap BtnDarkTemple", "wait 20", "tap BtnMonsterInfo", "wait 20", "tap Goblin", "wait 10");

			UIDlgMonsterInfo info = Assert.IsType<UIDlgMonsterInfo>(DialogManager.instance.topDialog);
			Assert.Equal(new Guid(Fighters.GoblinId), info.monster.templateId);
			Assert.Equal(kills.ToString(), info.transform.Find("KillCount").GetComponent<UnityEngine.UI.Text>().text);
			// The first text under Drops names the potion, the goblin's drop.
			Assert.Equal("Potion", info.transform.Find("Drops").GetComponentInChildren<UnityEngine.UI.Text>().text);
		}

		static int Potions()
		{
			// Counts potions in the item inventory only; the hunting bag is not included.
			return D.selfCharacter.itemInventory.GetItemCount<TORRILIO.Item>(new Guid(Items.PotionId));
		}

		/// <summary>Into the town with the Power Strike equipped in the first skill slot.</summary>
		static ItemSkill ToTownWithTheSkill()
		{
			ToTown();
			// Opens the skill tab, picks the Power Strike from the item inventory and puts it in
			// slot 0, then closes.
			Play(60, "tap BtnSkill", "tap BtnItemInventory", "tap PowerStrike", "tap Slot_0", "wait 5", "tap BtnClose");
			// Every skill test returns the item from slot 0, which this call checks is an
			// ItemSkill.
			return Assert.IsType<ItemSkill>(D.selfCharacter.skillEquipments.GetItem(0));
		}

		/// <summary>Once the fight shows its first damage on the target, the skill is cast at it for its 10 MP and cools down.</summary>
		static void CastTheSkillOnceTheFightHasBegun(CharacterActor target, ItemSkill strike)
		{
			// The cast waits until hits show on the target, so the target is in range and the
			// fight has begun.
			Assert.True(PlayUntil(() => target.uiObject && Array.Exists(target.uiObject.GetComponentsInChildren<UIDamage>(), damage => damage.text.text.StartsWith("-")), 1200));
			float mp = D.selfCharacter.pointContainer.MP;
			// A single tap on the skill slot with 50 frames for the cast to go through.
			Play(60, "tap SkillSlot", "wait 50");

			// Exactly 10 MP is spent, compared to 3 decimal places.
			Assert.Equal(mp - 10f, D.selfCharacter.pointContainer.MP, 3);
			Assert.True(strike.skill.coolTimer.isActive);
		}

		[Fact]
		public void TheSkillEquippedInItsSlotIsCastAtTheTargetAndThePotionsRestoreHPFromTheShortcutAndTheAutoSlot()
		{
			ItemSkill strike = ToTownWithTheSkill();
			// The first tap on BtnAuto toggles auto-play so the fight is started by hand.
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200", "tap BtnAuto");

			Play(20, "tap Mover (Slime(Clone))", "wait 5", "tap BtnAttack", "wait 5");
			// The target is whatever the tap picked, as in the tapped-monster test.
			CastTheSkillOnceTheFightHasBegun(D.selfController.targetActor, strike);

			// The bag's HP shortcut uses a potion: 30 HP.
			D.selfCharacter.pointContainer.HP = 20f;
			int potions = Potions();
			// From 20 HP the potion's 30 gives 50; the range down to 40 allows for hits taken in
			// the frames.
			Play(20, "tap BtnInventory", "wait 5", "tap BtnPotion", "wait 1", "tap BtnClose");
			Assert.Equal(potions - 1, Potions());
			Assert.InRange(D.selfCharacter.pointContainer.HP, 40f, 50f);

			// On auto-play, the auto slot uses one at a third of the HP.
			D.selfCharacter.pointContainer.HP = 20f;
			Play(10, "tap BtnAuto", "wait 5");
			// The second potion is used on its own, since HP 20 is below the auto slot's third of
			// the HP.
			Assert.Equal(potions - 2, Potions());
		}

		[Fact]
		public void TheSkillIsCastAtTheTimedBoss()
		{
			ItemSkill strike = ToTownWithTheSkill();
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");

			// The boss is not tapped but set as the target directly, then attacked with BtnAttack.
			CharacterActor boss = D.selfScene.spawnManager.GetSpawnedTimedBossMonster().character.actor;
			D.selfController.targetActor = boss;
			Play(10, "tap BtnAttack", "wait 5");
			CastTheSkillOnceTheFightHasBegun(boss, strike);
		}

		[Fact]
		public void ASkillCastsAgainOnceItsCooldownHasPassedInFramesAndASpentTicketComesBackAfterItsRefillTime()
		{
			ItemSkill strike = ToTownWithTheSkill();
			int tickets = D.selfCharacter.entranceTicketTimer.chargeCount;
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");
			// Entering the floor spent one ticket; the refill is checked at the end.
			Assert.Equal(tickets - 1, D.selfCharacter.entranceTicketTimer.chargeCount);

			Play(20, "tap Mover (Slime(Clone))", "wait 5", "tap BtnAttack", "wait 5");
			// The first cast starts the cooldown; MP is read after it.
			Play(60, "tap SkillSlot", "wait 50");
			float mp = D.selfCharacter.pointContainer.MP;
			// The 5 s cooldown: a cast 4 s later is refused, one once it has passed is cast.
			Play(240, "wait 180", "tap SkillSlot", "wait 50");
			// MP unchanged shows the cast during the cooldown was refused.
			Assert.Equal(mp, D.selfCharacter.pointContainer.MP, 3);
			// Waits until the cooldown ends, up to 120 frames, before casting again.
			Assert.True(PlayUntil(() => !strike.skill.coolTimer.isActive, 120));
			Play(60, "tap SkillSlot", "wait 50");
			// The cast after the cooldown spends exactly 10 MP again.
			Assert.Equal(mp - 10f, D.selfCharacter.pointContainer.MP, 3);

			// A ticket refills in 60 s.
			Assert.Equal(tickets - 1, D.selfCharacter.entranceTicketTimer.chargeCount);
			// Up to 3000 frames are given for the one spent ticket to come back.
			Assert.True(PlayUntil(() => D.selfCharacter.entranceTicketTimer.chargeCount == tickets, 3000));
		}

		[Fact]
		public void TheSceneSelectionTradesFiveTicketsOfTheFloorForThreeOfItsRewardsAndRefusesFewer()
		{
			ToTown();
			Scene floor = (Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor1Id));
			// Four monster tickets, one short of the five a trade takes; five PK tickets, enough
			// for one trade.
			D.selfCharacter.sceneData.AddMonsterTicket(floor, 4);
			D.selfCharacter.sceneData.AddPkTicket(floor, 5);
			int potions = Potions();
			Play(20, "tap BtnDarkTemple", "wait 5");
			// The label shows held and needed tickets as 4/5.
			Assert.Equal("Monster tickets 4/5", UIDlgSelectScene.instance.transform.Find("MonsterTickets").GetComponent<UnityEngine.UI.Text>().text);

			Play(5, "tap BtnRewardMonsterTicket", "wait 1");
			Assert.Equal(4, D.selfCharacter.sceneData.GetMonsterTicket(floor));
			// With 4 the trade is refused: the tickets stay and no potion is given.
			Assert.Equal(potions, Potions());

			D.selfCharacter.sceneData.AddMonsterTicket(floor, 1);
			Play(5, "tap BtnRewardMonsterTicket", "wait 1");
			// The fifth ticket allows the trade: all 5 are spent and 3 potions are given, with the
			// reward dialog.
			Assert.Equal(0, D.selfCharacter.sceneData.GetMonsterTicket(floor));
			Assert.Equal(potions + 3, Potions());
			Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);

			Play(5, "tap BtnRewardPkTicket", "wait 1");
			Assert.Equal(0, D.selfCharacter.sceneData.GetPkTicket(floor));
			// The PK tickets trade the same way, here for 3 helmets.
			Assert.Equal(3, D.selfCharacter.itemInventory.GetItemCount<TORRILIO.Item>(new Guid(Items.HelmetId)));
		}

		[Fact]
		public void QuittingInTownSendsTheAutoPlayOfTheFloorChosenForTheTimeItsSimulationLastsAndQuits()
		{
			ToTown();
			int tickets = D.selfCharacter.entranceTicketTimer.chargeCount;
			// Escape opens the quit dialog, which offers auto-play while away.
			Play(5, "key Escape", "wait 2");
			UIDlgCommon quit = TORRILIO.AppManager.instance.quitDialog;
			Assert.Equal("Quit the game?\nOr let your character hunt on its own while you are away.", quit.textContent.text);

			// The text printed during these frames holds the request sent for the offline hunt.
			string printed = Play(1200, "tap Auto-play", "wait 30", "tap Dark Temple 1F", "wait 60");

			Assert.Equal("Your character hunts on its own until you come back.", quit.textContent.text);
			// The offline hunt spends an entrance ticket like entering the floor.
			Assert.Equal(tickets - 1, D.selfCharacter.entranceTicketTimer.chargeCount);
			// The regex needs the floor's id, then PKTimerEnd, SimulationSeed and SimulationTime
			// in that order, capturing the time.
			Match sent = Regex.Match(printed, "\"SceneId\": \"" + Hunting.Floor1Id + "\",\\s*\"PKTimerEnd\": \"[^\"]*\",\\s*\"SimulationSeed\": -?\\d+,\\s*\"SimulationTime\": ([\\d.]+)");
			Assert.True(sent.Success);
			// The captured time is parsed with the invariant culture because it uses "." as its
			// decimal point.
			Assert.True(float.Parse(sent.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) > 0f);
			// After the request is sent the app is set to quit.
			Assert.True(TORRILIO.AppManager.isQuitting);
		}

		[Fact]
		public void TheDemosFirstLoginSimulatesTheHuntRegisteredForItAndShowsWhatItEarned()
		{
			// Demo.IntroName is used so the first login finds a hunt registered for it.
			NewPlayer(Demo.IntroName);
			// A new process's first scene load asks for the auto-play's result; the tests before
			// this one have spent the flag that says so.
			typeof(SceneLogic).GetField("mFirstLoading", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);

			// Starts the game, picks a preset, types the name, confirms, and closes the help page.
			Play(900, "wait 60", "tap BtnStart", "wait 60", "tap Preset2", "tap BtnConfirm", "type InputField Hunter", "tap OK", "wait 60", "tap DlgHelp(Clone)/BtnClose", "wait 5");

			UIDlgRewardItem reward = Assert.IsType<UIDlgRewardItem>(DialogManager.instance.topDialog);
			// The reward dialog is the auto-play result, and its potion entry matches the potions
			// now in the hunting bag.
			Assert.True(reward.isAutoPlayResult);
			NorneFen.GDK.ItemReferer potions = reward.rewardItemList.Single(item => item.templateId == Items.PotionId);
			Assert.Equal(D.selfCharacter.huntingBag.GetItemCount<TORRILIO.Item>(new Guid(Items.PotionId)), potions.itemCount);
			// The simulated hunt recorded kills of slimes or goblins or both.
			Assert.True(D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.SlimeId)) + D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.GoblinId)) > 0);
		}

		[Fact]
		public void ASimulationForItsTimeKeepsItsKillsAndDropsAndATimeOnlyOneRollsThemBackAndRunsToTheDeath()
		{
			ToTown();
			TORRILIO.Character hero = D.selfCharacter;
			Scene floor = (Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor1Id));
			int slimes = hero.huntingStats.GetKillCount(new Guid(Fighters.SlimeId));
			int potions = Potions();
			float hp = hero.pointContainer.HP;

			SimulationResult[] result = { new SimulationResult() };
			// The coroutine is run to its end with MoveNext alone, without playing frames; its
			// result lands in the one-element array.
			IEnumerator run = AutoManager.instance.ProcessSimulate(hero, floor, NorneFen.Clock.UtcNow, 0f, 7, 0f, true, result);
			while (run.MoveNext()) { }

			// The run ended in death after killing monsters and spending potions.
			Assert.Equal("Dead", result[0].endReason);
			Assert.True(result[0].monsterCount > 0 && result[0].hpPotionDelta < 0);
			// Kills, potions, HP and the hunting bag are as before, so nothing of this run stays
			// on the hero.
			Assert.Equal(slimes, hero.huntingStats.GetKillCount(new Guid(Fighters.SlimeId)));
			Assert.Equal(potions, Potions());
			Assert.Equal(hp, hero.pointContainer.HP);
			Assert.Equal(0, hero.huntingBag.occupiedSlots);

			long elapsed = 0;
			// A 60-second run that began a minute ago returns the time it simulated.
			float time = AutoManager.instance.Simulate(hero, floor, NorneFen.Clock.UtcNow.AddMinutes(-1), 60f, 7, ref elapsed);
			// The run may go past the 60 s asked for, up to 68 s, but not stop short of it.
			Assert.InRange(time, 60f, 68f);
			Assert.True(hero.huntingStats.GetKillCount(new Guid(Fighters.SlimeId)) + hero.huntingStats.GetKillCount(new Guid(Fighters.GoblinId)) > 0);
			// This run keeps its kills and its drops in the hunting bag.
			Assert.True(hero.huntingBag.occupiedSlots > 0);
		}

		static int Hunted(TORRILIO.Character character)
		{
			// Empty slots are skipped; the stacks' counts are summed, giving the number of items
			// hunted.
			return character.huntingBag.slots.Where(item => item).Sum(item => item.itemCount);
		}

		[Fact]
		public void ASimulatedPkWinTakesWhatTheLoserDropsOfItsHuntAndALossGivesWhatTheHeroDropsToTheWinner()
		{
			ToTown();
			TORRILIO.Character hero = D.selfCharacter;
			Scene floor = (Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor1Id));
			// A second character from the hero's template plays the opponent.
			TORRILIO.Character rival = (TORRILIO.Character)CharacterManager.instance.CreateInstance(new Guid(Templates.HeroId), Guid.NewGuid());
			// The fight's window starts ten minutes ago and lasts 600 seconds, so it ends about
			// now.
			DateTime start = NorneFen.Clock.UtcNow.AddMinutes(-10);

			// The rival hunts five monsters (a potion each), then drops what it rolls to the hero.
			UnityEngine.Random.InitState(3);
			// A win with 5 monsters: the rival hunts five potions, and the hero takes what the
			// rival drops.
			AutoManager.instance.SimulateCombat(hero, CombatResult.PK_Win, rival, 5, floor, start, 600f);
			int taken = Hunted(hero);
			Assert.InRange(taken, 1, 5);
			// Nothing is made or lost: the items the hero took plus the rival's rest are 5.
			Assert.Equal(5 - taken, Hunted(rival));

			UnityEngine.Random.InitState(4);
			// A loss with no monsters: the hero drops part of what it took, which goes to the
			// rival.
			AutoManager.instance.SimulateCombat(hero, CombatResult.PK_Lose, rival, 0, floor, start, 600f);
			int lost = taken - Hunted(hero);
			Assert.InRange(lost, 1, taken);
			// The rival's count grows by exactly what the hero lost.
			Assert.Equal(5 - taken + lost, Hunted(rival));
		}

		static FactorContainer2 Factors(float damage = 0f, float defense = 0f)
		{
			// Only physical damage and defense are set; every other factor keeps its default.
			return new FactorContainer2 { PhysicalDamage = damage, PhysicalDefense = defense };
		}

		[Fact]
		public void ASkillHitIsItsAttackLessDefenseScaledByTheTargetsSkillScaleAndDebuffDefense()
		{
			FactorContainer2 attacker = Factors(damage: 30f);
			FactorContainer2 target = Factors(defense: 10f);
			target.SkillScale = 0.5f;
			target.DebuffDefense = 20f;

			// Traced: (30 - 10) * 1.5 * 0.8 = 24, the same factors as the player case below but
			// with the full defense.
			Assert.Equal(24f, CombatHelper.CalcResultDamage(attacker, target, false, false, 0f, true), 3);
			// Between players the defense counts half: (30 - 5) * 1.5 * 0.8.
			Assert.Equal(30f, CombatHelper.CalcResultDamage(attacker, target, true, true, 0f, true), 3);
			// A hit time scales the attack by the attacks made in it: 2 s at speed 1.5, three hits.
			Assert.Equal(72f, CombatHelper.CalcResultDamage(Set(attacker, a => a.AttackSpeed = 1.5f), target, false, false, 2f, true), 3);

			// An attack of 5 against a defense of 10 leaves nothing, which counts as a miss
			// dealing 0.
			Damage blocked = CombatHelper.CalcDamage(Factors(damage: 5f), Factors(defense: 10f), false, false, 0f, true);
			Assert.True(blocked.isMissed);
			Assert.Equal(0f, blocked.resultDamage);
			// Each Damage from CalcDamage is disposed once its fields are checked.
			blocked.Dispose();
		}

		[Fact]
		public void ANormalHitMissesOnTheTargetsDodgeAndElseRollsItsRangeItsCriticalAndItsMinimum()
		{
			FactorContainer2 attacker = Factors(damage: 20f);
			FactorContainer2 dodger = Factors();
			dodger.Agility = 2f;
			// With Agility 2 against the attacker's default accuracy, this normal hit misses.
			Damage missed = CombatHelper.CalcDamage(attacker, dodger, false, false, 0f, false);
			Assert.True(missed.isMissed);
			Assert.Equal(0f, missed.resultDamage);
			missed.Dispose();

			// Full accuracy narrows the range to its top, 1.1; a sure critical doubles (1 + CriticalHit).
			attacker.Accuracy = 100f;
			attacker.CriticalRate = 1f;
			attacker.CriticalHit = 0.5f;
			Damage critical = CombatHelper.CalcDamage(attacker, Factors(), false, false, 0f, false);
			Assert.True(critical.isCriticalHit);
			// Traced: 20 * 1.1 = 22 at the top of the range, times 2 * (1 + 0.5) = 3, gives 66.
			Assert.Equal(20f * 1.1f * 3f, critical.resultDamage, 3);
			critical.Dispose();

			// A landed hit deals at least the attacker's minimum damage.
			FactorContainer2 weak = Factors(damage: 1f);
			weak.MinDamage = 4f;
			// Attack 1 less defense 10 is below zero, so the result is the attacker's minimum of
			// 4.
			Assert.Equal(4f, CombatHelper.CalcResultDamage(weak, Factors(defense: 10f), false, false, 0f, false));
		}

		[Fact]
		public void AReflectedSkillSendsItsDamageBackScaled()
		{
			FactorContainer2 target = Factors();
			target.ReflectionRate = 1f;
			target.ReflectionScale = 0.5f;

			// With a sure reflection at half scale, the target takes 0 and 40 * 0.5 = 20 goes
			// back.
			Damage damage = CombatHelper.CalcDamage(Factors(damage: 40f), target, false, false, 0f, true);

			Assert.Equal(0f, damage.resultDamage);
			Assert.Equal(20f, damage.reflectionDamage, 3);
			damage.Dispose();
		}

		static T Set<T>(T target, Action<T> set)
		{
			set(target);
			return target;
		}

		[Fact]
		public void APlayersPkRateAddsItsItemBandsAndItsPotionsPickTheirRateAndPairScale()
		{
			PKManager pk = PKManager.instance;
			// The bands are cleared so that only the two known ones count.
			pk.itemCounts.Clear();
			pk.itemCounts.Add(new PKManager.ItemCount { itemCount = new Vector2(0, 5), pkRate = 0.1f });
			pk.itemCounts.Add(new PKManager.ItemCount { itemCount = new Vector2(5, 10), pkRate = 0.2f });
			// Traced: 7 items fill the first band (5 * 0.1 = 0.5) and 2 of the second (2 * 0.2 =
			// 0.4), giving 0.9.
			Assert.Equal(0.9f, pk.GetItemCountRate(7), 3);
			// For 12 items both bands are full, 0.5 + 5 * 0.2 = 1.5, and the 2 beyond the last
			// band add nothing.
			Assert.Equal(1.5f, pk.GetItemCountRate(12), 3);

			pk.potionCounts.Clear();
			pk.potionCounts.Add(new PKManager.PotionCount { potionRateType = PotionRate.Medium, potionRate = new Vector2(0.3f, 0.7f) });
			Assert.Equal(PotionRate.Medium, pk.GetPotionRate(0.5f));
			// A rate of 0.5 falls in the 0.3 to 0.7 band and is Medium; 0.9 is outside every band
			// and gives Low.
			Assert.Equal(PotionRate.Low, pk.GetPotionRate(0.9f));

			// A High against a Low potion rate gives a scale of 1.
			Assert.Equal(1f, pk.GetPkHpPotionRate(PotionRate.High, PotionRate.Low));
		}
	}
}
