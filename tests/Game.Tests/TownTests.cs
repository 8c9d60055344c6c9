/*
 * Plays the start into the town: the server is chosen, the new character is named, and the town's
 * buttons are tapped. The tests check the scene status, the character's name and the dialog on
 * top, covering both an accepted name and a refused one, plus a later rename.
 */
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
	/// The start into the town, played with the player's input: the server chosen, the new
	/// character named, the town's buttons tapped.
	/// </summary>
	[Collection("Player")]
	public class TownTests : PlayerTest
	{
		[Fact]
		public void TheStartReachesTheTownWithTheNamedCharacter()
		{
			Play(600, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120");

			// An accepted name lets the town leave PrePlay, and the name also shows in the main
			// layout.
			Assert.Equal(SceneLogicStatus.Play, TownLogic.instance.status);
			Assert.Equal("Heroine", D.selfCharacter.characterName);
			Assert.True(D.selfCharacter.isValidName);
			Assert.Equal("Heroine", GameObject.Find("MainLayout/CharacterName").GetComponent<UnityEngine.UI.Text>().text);
			Assert.IsNotType<DlgInput>(DialogManager.instance.topDialog);
		}

		[Fact]
		public void ARefusedNameLeavesTheInputOpen()
		{
			// A two-letter name is refused, so the town stays in PrePlay with the name input still
			// waiting.
			Play(600, "tap BtnServer", "type InputField Ab", "tap OK", "wait 60");

			Assert.True(CharacterManager.instance.waitingInputCharacterName);
			Assert.False(D.selfCharacter.isValidName);
			Assert.Equal(SceneLogicStatus.PrePlay, TownLogic.instance.status);
		}

		[Fact]
		public void TheRenameButtonOpensTheNameInputAndTheNewNameIsSaved()
		{
			// The help dialog that opens in the town is closed first, so that the rename button
			// can be tapped.
			Play(900, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120", "tap DlgHelp(Clone)/BtnClose", "tap BtnRename", "wait 5");
			Assert.IsType<DlgInput>(DialogManager.instance.topDialog);

			// The input dialog closes once the new name is saved on the character.
			Play(120, "type InputField Valkyrie", "tap OK", "wait 60");

			Assert.Equal("Valkyrie", D.selfCharacter.characterName);
			Assert.IsNotType<DlgInput>(DialogManager.instance.topDialog);
		}
	}
}
