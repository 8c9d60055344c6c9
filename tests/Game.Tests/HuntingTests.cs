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
	}
}
