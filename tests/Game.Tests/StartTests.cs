/*
 * Plays the start scene and checks the sign-in chain. After sixty frames the chain stops at the
 * Login step until the server button is tapped, and each step prints its entry in a fixed order.
 * The choice made on the server screen decides which user comes back: the device login, a new
 * user, or a custom id. Several tests close the player and call NewPlayer to start a second run,
 * which reads what the first run saved in PlayerPrefs. The last two tests check how a request's
 * callback gets an error code, and that a request sent before the connection is answered only once
 * it exists.
 */
using System;
using System.IO;
using System.Linq;
using NorneFen;
using NorneFen.Network;
using Play;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The first scene as the start loads it: the sign-in steps run through ClientDummy, then the
	/// login of the server selection's choice, and a second run logs in with the login it saved.
	/// </summary>
	[Collection("Player")]
	public class StartTests : PlayerTest
	{
		public override void Dispose()
		{
			// The error rate is static, so a test that sets it to 1 would make every later test in
			// the collection fail its requests unless it is reset here.
			NetworkManager.testErrorRate = 0f;
			base.Dispose();
		}

		[Fact]
		public void SignInStepsRunInOrderAndTheLoginWaitsForTheServerChosen()
		{
			// Sixty frames are enough to connect and load, but the chain stays at Login because
			// the server button has not been tapped yet.
			string printed = Play(60);

			AuthProcessManager auth = AuthProcessManager.instance;
			Assert.True(NetworkManager.instance.isConnected);
			Assert.Contains("Message/ServiceStatus/OK", TORRILIO.DataProxy.instance.loadingLog);
			Assert.True(auth.isProcessing);
			Assert.Equal("Login", auth.currentProcess.authProcessName);
			Assert.False(LoginManager.instance.isLoggedIn);

			printed += Play(60, "tap BtnServer");

			Assert.False(auth.isProcessing);
			Assert.True(auth.isAllAuthSuccess);
			Assert.True(LoginManager.instance.isLoggedIn);
			// Finds the first index of each step's "Enter - " line in the combined output, where
			// -1 means the step never printed. The order check below then needs these indexes to
			// rise, for example SystemCheck before ServiceStatus before AssetBundle.
			int[] entered = Array.ConvertAll(new[] { "SystemCheck", "ServiceStatus", "AssetBundle", "SelectServer", "Login" }, step => printed.IndexOf("Enter - " + step));
			Assert.DoesNotContain(-1, entered);
			Assert.Equal(entered.OrderBy(index => index), entered);
		}

		[Fact]
		public void AnEmptyServiceStatusAnswerPastItsRetriesLetsTheSignInGoOn()
		{
			string folder = Path.Combine(Application.persistentDataPath, "ServiceStatus");
			Directory.CreateDirectory(folder);
			// An empty answer body in a local folder gives the status step a reply with nothing in
			// it, with no network involved.
			File.WriteAllText(Path.Combine(folder, "English"), string.Empty);
			// FindObjectsOfTypeAll also returns inactive and asset instances, so every copy of the
			// step is pointed at the folder before the first frame plays.
			foreach (AuthProcess_ServiceStatus step in Resources.FindObjectsOfTypeAll<AuthProcess_ServiceStatus>())
				step.serviceStatusURL = "file://" + folder + "/";

			Play(60);

			Assert.Equal("Login", AuthProcessManager.instance.currentProcess.authProcessName);
		}

		[Fact]
		public void TheServerChoiceLogsInAsANewUserOrAsTheCustomIdKeptOnlyWithItsToggle()
		{
			Guid device = LogIn("tap BtnServer");
			// The new-game toggle must give a user that differs from the device login.
			Guid newUser = LogIn("tap ToggleNewGame", "tap BtnServer");
			Assert.NotEqual(device, newUser);
			// The new user's run goes on into the town. PlayUntil gets up to 600 frames for
			// TownLogic to exist.
			Assert.True(PlayUntil(() => TORRILIO.TownLogic.instance, 600));

			Guid custom = Guid.NewGuid();
			Assert.Equal(custom, LogIn("type InputCustomId " + custom, "tap BtnServer"));
			// Without the save toggle, the custom id is used for this login but is not written
			// into the saved login info.
			Assert.DoesNotContain(custom.ToString(), PlayerPrefs.GetString(LoginManager.KEY_LoginInfo));
			// With the toggle on, an input that isn't a Guid does not log in as a custom id. The
			// run comes back as the new user saved earlier.
			Assert.Equal(newUser, LogIn("tap ToggleSaveCustomId", "type InputCustomId no-guid", "tap BtnServer"));
			Assert.Equal(custom, LogIn("tap ToggleSaveCustomId", "type InputCustomId " + custom, "tap BtnServer"));
			// A valid id typed with the toggle on is both used for the login and kept in the saved
			// login info.
			Assert.Contains(custom.ToString(), PlayerPrefs.GetString(LoginManager.KEY_LoginInfo));
		}

		/// <summary>A new run of the player, which plays the lines and returns the user it logs in.</summary>
		Guid LogIn(params string[] lines)
		{
			// Every call closes the player and starts a fresh run, while PlayerPrefs from earlier
			// runs stay in place.
			UnityPlayer.Close();
			NewPlayer();
			Play(5, lines);
			// The lines get only five frames. After that, the login has up to 300 frames to
			// finish, and a run that never logs in fails here instead of returning an id.
			Assert.True(PlayUntil(() => LoginManager.instance.isLoggedIn, 300));
			return LoginManager.instance.selfUserId;
		}

		[Fact]
		public void DeviceLoginIsSavedAndASecondRunLogsInWithIt()
		{
			Play(60, "tap BtnServer");

			LoginManager login = LoginManager.instance;
			Assert.True(login.isLoggedIn);
			Guid userId = login.selfUser.userId;
			Assert.NotEqual(Guid.Empty, userId);
			UnityPlayer.Close();

			NewPlayer();
			// The saved login is readable on the new run before any frame is played.
			Assert.True(LoginManager.instance.HasLastLoginInfo());
			Play(60, "tap BtnServer");

			Assert.True(LoginManager.instance.isLoggedIn);
			Assert.Equal(userId, LoginManager.instance.selfUser.userId);
		}

		[Fact]
		public void ARequestAnsweredWithAnErrorCodeGivesTheCodeToItsCallback()
		{
			UnityPlayer.Run(60);
			// The connection is up after sixty frames. An error rate of 1 then gives every answer
			// the TEST code.
			NetworkManager.testErrorRate = 1f;
			ResponsePacket answer = null;
			NetworkErrorCode code = NetworkErrorCode.OK;

			// Send is not followed by any frames, so the callback must run within this call for
			// the assertions below to see it.
			SystemInfoRequest.Send((request, response) => { answer = response; code = response.errorCode; });

			Assert.NotNull(answer);
			Assert.Equal(NetworkErrorCode.TEST, code);
			// A request answered with an error must not stay counted as waiting.
			Assert.Equal(0, NetworkManager.instance.waitingRequestCount);
		}

		[Fact]
		public void ARequestSentBeforeTheConnectionWaitsForIt()
		{
			NetworkErrorCode? answer = null;
			// Sent before any frame has played, while the manager is still unconnected.
			SystemInfoRequest.Send((request, response) => answer = response.errorCode);

			Assert.False(NetworkManager.instance.isConnected);
			Assert.Null(answer);

			Play(10, "tap BtnServer");

			Assert.Equal(NetworkErrorCode.OK, answer);
		}
	}
}
