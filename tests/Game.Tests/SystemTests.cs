using System;
using System.IO;
using System.Linq;
using NorneFen;
using NorneFen.UI;
using Play;
using TORRILIO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The settings, the bug report and crash log, the admin and debug views with the consoles, and
	/// the demo, played with the player's input from the start.
	/// </summary>
	[Collection("Player")]
	public class SystemTests : IDisposable
	{
		readonly string mDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-system-" + Guid.NewGuid());

		public SystemTests()
		{
			NewRun();
		}

		public void Dispose()
		{
			UnityPlayer.Reset();
			Directory.Delete(mDataPath, true);
		}

		/// <summary>A run of the player, with what the last runs kept on the device.</summary>
		void NewRun()
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load();
		}

		/// <summary>Plays the lines and returns what the player printed meanwhile.</summary>
		static string Play(int frames, params string[] lines)
		{
			TextWriter console = Console.Out;
			StringWriter printed = new StringWriter();
			Console.SetOut(printed);
			try
			{
				UnityPlayer.input = new StringReader(string.Join("\n", lines));
				UnityPlayer.Run(frames);
			}
			finally
			{
				Console.SetOut(console);
			}
			return printed.ToString();
		}

		static string PlayInTown(int frames, params string[] lines)
		{
			return Play(frames, new[] { "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120" }.Concat(lines).ToArray());
		}

		static string PrintScreen()
		{
			return Play(1, "screen");
		}

		[Fact]
		public void ChangedOptionsTakeEffectAreKeptAndAreInForceOnTheNextRun()
		{
			PlayInTown(600, "tap BtnSettings", "tap TabGame", "tap Vibration", "tap Console", "tap TabGraphic", "tap BtnQualityDown", "wait 2");

			TORRILIO.OptionManager options = TORRILIO.OptionManager.instance;
			Assert.False(options.vibration);
			Assert.Equal(1, options.qualityValue);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.True(GameObject.Find("MainLayout/MessageLog").activeInHierarchy);
			Assert.Contains("\"1\"", PrintScreen());

			UnityPlayer.Close();
			QualitySettings.SetQualityLevel(5);
			NewRun();
			PlayInTown(600);

			options = TORRILIO.OptionManager.instance;
			Assert.False(options.vibration);
			Assert.True(options.showConsole);
			Assert.Equal(1, options.qualityValue);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.True(GameObject.Find("MainLayout/MessageLog").activeInHierarchy);
		}

		[Fact]
		public void SavingPowerForcesTheLowestQualityAndKeepsTheChoiceSaved()
		{
			PlayInTown(600, "tap BtnSettings", "tap TabGraphic", "tap BtnQualityUp", "tap SavePower", "wait 2");

			TORRILIO.OptionManager options = TORRILIO.OptionManager.instance;
			Assert.Equal(1, options.qualityValue);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.False(options.showGameEffect);
			Assert.False(NorneFen.FX.FXManager.instance.GetFXSetType("InGame").IsEnabledFXType("Particles"));
			string saved = PlayerPrefs.GetString(options.saveKey);
			Assert.Contains("\"_qualityValue\":3", saved);
			Assert.Contains("\"savePower\":true", saved);

			Play(10, "tap SavePower", "wait 2");

			Assert.Equal(3, options.qualityValue);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.True(options.showGameEffect);
		}

		[Fact]
		public void TheOptionListShowsTheQualityLevelInUse()
		{
			PlayInTown(600, "tap BtnSettings", "tap TabGraphic", "tap BtnQualityDown", "tap BtnOptions", "wait 2");

			string screen = PrintScreen();
			Assert.Contains("\"QualitySettings\"\n  \"Very Low\"", screen.Replace("\r", string.Empty));
		}

		[Fact]
		public void TheBugReportSendsTheTextAndEmailOfTheCharacter()
		{
			string printed = PlayInTown(600, "tap BtnSettings", "tap TabEtc", "tap BtnBugReport",
				"type InputField The sword vanished", "type Email hero@example.com", "tap Send", "wait 5");

			Assert.Contains("\"Description\": \"hero@example.com\\nThe sword vanished\"", printed);
			Assert.Contains("\"CharacterName\": \"Heroine\"", printed);
			Assert.False(ErrorManager.instance.isSendingReport);
			Assert.IsNotType<DlgBugReport>(DialogManager.instance.topDialog);
		}

		[Fact]
		public void APauseOfTheGameLongerThanTheRestoreTimeIsCheckedInASceneWithSpawns()
		{
			PlayInTown(600);
			// The spawn manager that a hunting scene's template holds.
			D.selfScene.spawnManager = D.selfScene.gameObject.AddComponent<SceneSpawnManager>();

			Assert.DoesNotContain("paused time", Play(2, "pause 0.5"));
			Assert.Contains("AbusingManager.OnApplicationPase() : paused time", Play(2, "pause 2.5"));
		}
	}
}
