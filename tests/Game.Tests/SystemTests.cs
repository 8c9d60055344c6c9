/*
 * Tests that drive the game through scripted player input, one line per action (tap, type, wait,
 * pause, screen), and then check the game's managers, saved preferences and printed output. Most
 * tests first log a character into town with PlayInTown and then run more lines with Play,
 * searching the string that comes back for the expected text. The options test closes the player
 * and starts a new one to show that choices are reloaded. The profiler test runs a local HTTP
 * listener on its own thread to receive the uploads. The toggler and camera tests build inactive
 * objects, set their fields, then activate them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NorneFen;
using NorneFen.UI;
using Pelnevel.Console;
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
	public class SystemTests : PlayerTest
	{
		/// <summary>
		/// Every script starts with the same login: tap the server button, type the name Heroine,
		/// confirm, and wait 120 frames. The caller's lines follow in order. The bug report test
		/// expects this character name.
		/// </summary>
		static string PlayInTown(int frames, params string[] lines)
		{
			return Play(frames, new[] { "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120" }.Concat(lines).ToArray());
		}

		/// <summary>
		/// The steps are joined by newlines into one string, so it can be passed as a single
		/// argument among other script lines. It opens the admin dialog through the settings info
		/// tab.
		/// </summary>
		const string OpenAdmin = "tap BtnSettings\ntap TabInfo\ntap BtnAdmin\nwait 2";

		/// <summary>
		/// Runs one frame with the screen line and returns what was printed. Tests search it for
		/// button names and labels.
		/// </summary>
		static string PrintScreen()
		{
			return Play(1, "screen");
		}

		[Fact]
		public void ChangedOptionsTakeEffectAreKeptAndAreInForceOnTheNextRun()
		{
			// Turns vibration off, turns the console on and lowers the quality one step. After
			// that, qualityValue 1 goes with Unity level 0.
			PlayInTown(600, "tap BtnSettings", "tap TabGame", "tap Vibration", "tap Console", "tap TabGraphic", "tap BtnQualityDown", "wait 2");

			TORRILIO.OptionManager options = TORRILIO.OptionManager.instance;
			Assert.False(options.vibration);
			Assert.Equal(1, options.qualityValue);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.True(GameObject.Find("MainLayout/MessageLog").activeInHierarchy);
			Assert.Contains("\"1\"", PrintScreen());

			// Setting Unity quality to 5 before the new player starts means the asserts below pass
			// only if the saved options are loaded and applied again.
			UnityPlayer.Close();
			QualitySettings.SetQualityLevel(5);
			NewPlayer();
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
			// Quality goes up and then power saving is switched on. The live value is forced to 1,
			// while the saved JSON keeps the chosen 3.
			PlayInTown(600, "tap BtnSettings", "tap TabGraphic", "tap BtnQualityUp", "tap SavePower", "wait 2");

			TORRILIO.OptionManager options = TORRILIO.OptionManager.instance;
			Assert.Equal(1, options.qualityValue);
			Assert.Equal(0, QualitySettings.GetQualityLevel());
			Assert.False(options.showGameEffect);
			Assert.False(NorneFen.FX.FXManager.instance.GetFXSetType("InGame").IsEnabledFXType("Particles"));
			string saved = PlayerPrefs.GetString(options.saveKey);
			Assert.Contains("\"_qualityValue\":3", saved);
			Assert.Contains("\"savePower\":true", saved);

			// Switching power saving off restores the saved choice. Value 3 gives Unity level 2,
			// just as value 1 gave level 0 above.
			Play(10, "tap SavePower", "wait 2");

			Assert.Equal(3, options.qualityValue);
			Assert.Equal(2, QualitySettings.GetQualityLevel());
			Assert.True(options.showGameEffect);
		}

		[Fact]
		public void ACameraEffectWithoutAnOptionFollowsThePowerSavingAndTheNextFollowsItsOption()
		{
			PlayInTown(600);
			// The object stays inactive while components and the effect list are set up, so the
			// effects' start code sees the finished list only once the object is activated.
			GameObject go = new GameObject("Camera");
			go.SetActive(false);
			go.AddComponent<Camera>();
			PostEffects effects = go.AddComponent<PostEffects>();
			effects.optionManager = TORRILIO.OptionManager.instance;
			UnityStandardAssets.ImageEffects.GlobalFog fog = go.AddComponent<UnityStandardAssets.ImageEffects.GlobalFog>();
			UnityStandardAssets.ImageEffects.GlobalFog glow = go.AddComponent<UnityStandardAssets.ImageEffects.GlobalFog>();
			// Both effects start disabled, so the asserts show that PostEffects switched them on.
			// Fog has no option item, while Glow names showGameEffect.
			fog.enabled = glow.enabled = false;
			effects.postEffectList.Add(new PostEffects.PostEffect { effectName = "Fog", effectComponent = fog });
			effects.postEffectList.Add(new PostEffects.PostEffect { effectName = "Glow", effectComponent = glow, optionItem = "showGameEffect" });
			go.SetActive(true);
			Play(2, "wait 2");

			Assert.True(fog.enabled);
			Assert.True(glow.enabled);
		}

		[Fact]
		public void TheOptionListShowsTheQualityLevelInUse()
		{
			PlayInTown(600, "tap BtnSettings", "tap TabGraphic", "tap BtnQualityDown", "tap BtnOptions", "wait 2");

			string screen = PrintScreen();
			// Carriage returns are stripped so the match holds whatever line endings the print
			// uses.
			Assert.Contains("\"QualitySettings\"\n  \"Very Low\"", screen.Replace("\r", string.Empty));
		}

		[Fact]
		public void TheBugReportSendsTheTextAndEmailOfTheCharacter()
		{
			string printed = PlayInTown(600, "tap BtnSettings", "tap TabEtc", "tap BtnBugReport",
				"type InputField The sword vanished", "type Email hero@example.com", "tap Send", "wait 5");

			// The email is placed before the text in Description, joined by an escaped newline.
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

			// A 0.5 second pause prints nothing, while 2.5 seconds logs the paused time. In this
			// setup, the checked limit therefore lies between the two.
			Assert.DoesNotContain("paused time", Play(2, "pause 0.5"));
			Assert.Contains("AbusingManager.OnApplicationPase() : paused time", Play(2, "pause 2.5"));
		}

		[Fact]
		public void AnExceptionGoesToTheServerTheAdminLogAndTheMessageLog()
		{
			PlayInTown(600, "tap BtnSettings", "tap TabGame", "tap Console", OpenAdmin);
			// The test exception is thrown from the admin error page. The three asserts find it in
			// the server payload, in the admin log with an Open button, and in red in the message
			// log.
			string printed = Play(120, "tap ErrorManager", "tap Exception", "tap ThrowLog", "tap Logger_Admin", "wait 2", "screen");

			Assert.Contains("\"ShortMessage\": \"SystemException: Test Exception\"", printed);
			Assert.Contains("\"SystemException: Test Exception\" [Open]", printed);
			Assert.Contains("\"<color=#ff0000>SystemException: Test Exception</color>\"", printed);
		}

		[Fact]
		public void TheAdminViewsDrawWhileTheAdminDialogIsOpenAndATypedCommandRuns()
		{
			PlayInTown(600, OpenAdmin);

			Assert.True(ManagerRoot.instance.showAdmin);
			string screen = PrintScreen();
			Assert.Contains("[AdminManager] [Logger_Admin] [ProfilerManager]", screen);
			Assert.Contains("GConsole", screen);

			// C opens the console. "hello Mary" gets an answer, while "show now" is refused
			// because Show takes no arguments.
			Play(60, "tap C", "type console_cmd_input hello Mary", "wait 2", "type console_cmd_input show now", "wait 2");

			// Only the last two console entries are read, which are the replies to the two typed
			// commands.
			string[] results = GConsole.entries.Skip(GConsole.entries.Count - 2).Select(e => e.message).ToArray();
			Assert.Equal("Hi Mary, have a nice day", results[0]);
			Assert.Equal("Command 'Show' takes 0 arguments, not 1", results[1]);

			Play(10, "tap DlgAdmin(Clone)/BtnClose", "wait 2");

			Assert.False(ManagerRoot.instance.showAdmin);
			Assert.DoesNotContain("GConsole", PrintScreen());
		}

		[Fact]
		public void TenDebugClicksSwitchToReleaseModeAndHideTheAdminButton()
		{
			// Ten taps on BtnDebug leave debug mode.
			PlayInTown(600, new[] { "tap BtnSettings", "tap TabInfo" }.Concat(Enumerable.Repeat("tap BtnDebug", 10)).ToArray());

			Assert.False(NorneFen.AppManager.debugMode);
			Assert.DoesNotContain("[BtnAdmin]", PrintScreen());
		}

		[Fact]
		public void AdminFieldsAreRefusedToACharacterWithoutAdminLevel()
		{
			PlayInTown(600, OpenAdmin, "tap AdminManager", "wait 2");

			// Without an admin level, no Gold field is drawn.
			Assert.DoesNotContain("<Gold:", PrintScreen());

			// With adminLevel 1, the Gold field appears and typing 5000 sets the character's gold.
			D.selfCharacter.adminLevel = 1;
			Play(30, "wait 2", "type Gold 5000", "wait 2");

			Assert.Equal(5000UL, D.selfCharacter.gold);
		}

		[Fact]
		public void TheProfilerUploadsItsDataToTheAddressOnThisMachine()
		{
			// Binding port 0 lets the system pick a free port. The listener is stopped so
			// HttpListener can take that port for the URL.
			TcpListener port = new TcpListener(IPAddress.Loopback, 0);
			port.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/file_upload/";
			port.Stop();
			List<string> uploads = new List<string>();
			using (HttpListener server = new HttpListener())
			{
				server.Prefixes.Add(url);
				server.Start();
				// Serves exactly two requests and keeps each body. GetContext blocks until a
				// request arrives.
				Thread serving = new Thread(() =>
				{
					while (uploads.Count < 2)
					{
						HttpListenerContext context = server.GetContext();
						using (StreamReader body = new StreamReader(context.Request.InputStream))
							uploads.Add(body.ReadToEnd());
						context.Response.Close();
					}
				});
				serving.Start();

				PlayInTown(600, OpenAdmin, "tap ProfilerManager", "wait 2");
				// The default upload URL is checked before it is redirected to the local server.
				Assert.Equal(Admin.ProfilerUploadURL, ProfilerManager.instance.profilerUploadURL);
				ProfilerManager.instance.profilerUploadURL = url;
				Play(120, "tap Profile with log file", "tap Start Profiler", "wait 30", "tap Stop Profiler", "tap Send Profiler Data");
				// Polls up to 100 times, sleeping 20 ms and running one frame each time (about two
				// seconds), until the upload result shows the data step.
				for (int i = 0; i < 100 && !ProfilerManager.instance.uploadResult.Contains(".data("); i++)
				{
					Thread.Sleep(20);
					UnityPlayer.Run(1);
				}

				// Fails after five seconds if the server thread has not received both uploads.
				Assert.True(serving.Join(5000));
				// The first upload is log text with frame data, and the second is a multipart form
				// carrying the uploadfile field.
				Assert.Contains("Frames ", uploads[0]);
				Assert.Contains("name=\"uploadfile\"", uploads[1]);
				Assert.Contains(".data(Done - )", ProfilerManager.instance.uploadResult);
			}
		}

		#region Togglers
		[Fact]
		public void AGroupControlsTheTogglersBesideItFromItsStartAndIsOnWhenTheyAre()
		{
			// Created inactive so toggleSelf is off on both components before their start runs.
			GameObject go = new GameObject("Group");
			go.SetActive(false);
			Toggler member = go.AddComponent<Toggler>();
			TogglerGroup group = go.AddComponent<TogglerGroup>();
			member.toggleSelf = group.toggleSelf = false;
			go.SetActive(true);

			// A group on the same object becomes the member's controller at start. The group is on
			// only while its member is.
			Assert.Same(group, member.controller);
			Assert.False(group.isOn);
			member.Toggle(true);
			Assert.True(group.isOn);
		}

		[Fact]
		public void AHideWithATweenDestroysTheTogglerThatIsOffOnlyWhereItsCallerAsks()
		{
			PlayInTown(600);
			GameObject go = new GameObject("Panel");
			go.SetActive(false);
			NorneFen.UI.iTweenDebut tween = go.AddComponent<NorneFen.UI.iTweenDebut>();
			tween.scale = tween.autoPivot = false;
			tween.fromPivot = tween.toPivot = NorneFen.UI.iTweenDebut.Pivot.Center;
			Toggler toggler = go.AddComponent<Toggler>();
			toggler.tweenDebut = tween;
			toggler.toggleSelf = false;
			toggler.destroyWhenOff = true;

			// Its start hides it without the destroy check.
			go.SetActive(true);
			Play(60, "wait 60");
			// A destroyed Unity object tests as false, so true here means the start hide left the
			// object alive.
			Assert.True(go);

			// An explicit Toggle(false) hides with the tween and then destroys the object, because
			// destroyWhenOff is set.
			toggler.Toggle(false);
			Play(60, "wait 60");
			Assert.False(go);
		}
		#endregion

		[Fact]
		public void TheDemoPlaysThePresetCharacterChosen()
		{
			// Starts a new player at the demo intro. Presets 1 and then 0 are tapped before
			// confirming and naming the character.
			NewPlayer(Demo.IntroName);
			Play(900, "wait 60", "tap BtnStart", "wait 60", "tap Preset1", "tap Preset0", "tap BtnConfirm", "type InputField Paladin", "tap OK", "wait 120");

			Assert.True(TORRILIO.AppManager.instance.isDemo);
			Assert.Equal(Demo.AssetURL, AssetBundleManager.instance.customDownloadURL);
			// In the demo, asset bundles come from a local file URL.
			Assert.StartsWith("file://", AssetBundleManager.instance.customDownloadURL);
			Assert.Equal(SceneLogicStatus.Play, SceneLogic.instance.status);
			Character knight = D.selfCharacter;
			Assert.Equal("Paladin", knight.characterName);
			Assert.Equal(2, knight.levelContainer.Level);
			Assert.Equal(5000UL, knight.gold);
			Assert.Equal(100, D.selfPlayer.cc);
			// The right-hand item must be the preset sword at enchant level 3, and the preset
			// panel must be gone after confirming.
			Item sword = knight.itemEquipments.GetItem(EquipSlot.RightHand) as Item;
			Assert.Equal(Items.SwordId, sword.templateId.ToString());
			Assert.Equal(3, sword.enchantLevel);
			Assert.Null(GameObject.Find("DemoPresets"));
		}
	}
}
