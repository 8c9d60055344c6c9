using System;
using System.IO;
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
	public class HuntingTests : IDisposable
	{
		readonly string mDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-hunting-" + Guid.NewGuid());

		public HuntingTests()
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load();
			UnityEngine.Random.InitState(12);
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

		/// <summary>Frames pass until the condition holds, at most the count.</summary>
		static bool PlayUntil(Func<bool> condition, int frames)
		{
			for (int played = 0; played < frames && !condition(); played += 10)
				UnityPlayer.Run(10);
			return condition();
		}

		/// <summary>Into the town with a named character.</summary>
		static void ToTown()
		{
			Play(600, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120");
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
		}

		/// <summary>From the town's scene list into the first floor.</summary>
		static void ToHunting()
		{
			ToTown();
			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");
			Assert.Equal(SceneLogicStatus.Play, GameLogic.instance.status);
		}

		[Fact]
		public void TheSceneListPortalsIntoTheHuntingSceneAndThePortalLeadsBackToTown()
		{
			ToTown();
			int tickets = D.selfCharacter.entranceTicketTimer.chargeCount;

			Play(400, "tap BtnDarkTemple", "tap Dark Temple 1F", "wait 200");

			Assert.Equal(new Guid(Hunting.Floor1Id), D.selfScene.templateId);
			Assert.Equal(SceneLogicStatus.Play, GameLogic.instance.status);
			Assert.NotEmpty(D.selfScene.spawnManager.spawnedCharacters);
			Assert.Equal(tickets - 1, D.selfCharacter.entranceTicketTimer.chargeCount);

			Play(600, "tap BtnTown", "wait 500");

			Assert.True(D.selfScene.sceneOptions.isTown);
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
			Assert.Equal("Heroine", D.selfCharacter.characterName);
		}

		[Fact]
		public void AFloorWhoseRequirementIsUnmetIsRefusedAndTheSelectionStaysOpen()
		{
			ToTown();

			Play(100, "tap BtnDarkTemple", "tap Dark Temple 2F", "wait 30");

			Assert.False(((Scene)SceneManager.instance.GetTemplate(new Guid(Hunting.Floor2Id))).portalRequirements.isSatisfiedLevel);
			Assert.True(D.selfScene.sceneOptions.isTown);
			Assert.NotNull(UIDlgSelectScene.instance);
			Assert.Null(UIDlgSelectScene.instance.selectedScene);
			Assert.Equal(5, D.selfCharacter.entranceTicketTimer.chargeCount);
		}

		[Fact]
		public void ATappedMonsterIsAttackedToItsDeathAndDropsItsItemsAndAutoPlayFindsTheNext()
		{
			ToHunting();
			Play(20, "tap BtnAuto", "wait 5");
			Assert.False(D.selfController.isPlayingAuto);

			Play(20, "tap Mover (Slime(Clone))", "wait 5", "tap BtnAttack", "wait 5");
			CharacterActor slime = D.selfController.targetActor;
			Assert.Equal(new Guid(Fighters.SlimeId), slime.character.templateId);
			Assert.True(PlayUntil(() => slime.uiObject && Array.Exists(slime.uiObject.GetComponentsInChildren<UIDamage>(), damage => damage.text.text.StartsWith("-")), 1200));

			Assert.True(PlayUntil(() => slime.character.status == CharacterStatus.Dead, 1800));
			Assert.True(D.selfCharacter.huntingStats.GetKillCount(new Guid(Fighters.SlimeId)) >= 1);
			Assert.True(D.selfCharacter.dungeonOffice.GetUpgradeData(new Guid(Hunting.Floor1Id)).monsterKill >= 1);
			Assert.True(D.selfCharacter.huntingBag.GetItemCount(new Guid(Items.PotionId), true) >= 1);
			Assert.True(D.selfCharacter.levelContainer.EXP > 0f);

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
			D.selfCharacter.pointContainer.HP = 1f;

			Assert.True(PlayUntil(() => D.selfCharacter.status == CharacterStatus.Dead, 1800));

			Assert.True(PlayUntil(() => D.selfScene && D.selfScene.sceneOptions.isTown && TownLogic.instance && TownLogic.instance.status == SceneLogicStatus.Play, 1200));
			Assert.Equal(CharacterStatus.Normal, D.selfCharacter.status);
			Assert.Equal(D.selfCharacter.pointContainer.MaxHP, D.selfCharacter.pointContainer.HP);
		}

		[Fact]
		public void TheBossKilledClearsTheFloorAndOffersTheNextOne()
		{
			ToHunting();
			MonsterController boss = D.selfScene.spawnManager.GetSpawnedTimedBossMonster();
			Assert.NotNull(boss);

			Assert.True(PlayUntil(() => DialogManager.instance.topDialog is UIDlgAutoTeleport, 3600));

			Assert.True(D.selfCharacter.sceneData.IsCleared(D.selfScene.template as Scene));
			Play(100, "tap BtnMoveToNext", "wait 60");
			Assert.IsType<UIDlgAutoTeleport>(DialogManager.instance.topDialog);

			Play(700, "tap BtnMoveToTown", "wait 600");
			Assert.True(D.selfScene.sceneOptions.isTown);
		}

		[Fact]
		public void TheCombatHistoryListsTheDeathWithItsSceneAndKiller()
		{
			ToHunting();
			Play(10, "tap BtnAuto");
			D.selfCharacter.pointContainer.HP = 1f;
			Assert.True(PlayUntil(() => D.selfCharacter.status == CharacterStatus.Dead, 1800));
			CombatEvent death = D.selfCharacter.combatHistory.lastCombatEvent;
			Assert.Equal(CombatResult.Dead, death.result);

			Play(20, "tap BtnCombatHistory", "wait 10");

			UIDlgCombatHistory dialog = Assert.IsType<UIDlgCombatHistory>(DialogManager.instance.topDialog);
			UICombatHistoryItem item = dialog.GetComponentInChildren<UICombatHistoryItem>();
			Assert.Same(death, item.combatEvent);
			Assert.Equal("Dead", item.transform.Find("Result").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Equal("Dark Temple 1F", item.transform.Find("Scene").GetComponent<UnityEngine.UI.Text>().text);
			Assert.Contains(item.transform.Find("Opponent").GetComponent<UnityEngine.UI.Text>().text, new[] { "Slime", "Goblin", "Boss" });
		}
	}
}
