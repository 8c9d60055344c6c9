using System;
using System.IO;
using NorneFen;
using NorneFen.Network;
using Play;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The first scene as the start loads it: the sign-in steps run through ClientDummy, then the
	/// login, and a second run logs in with the login it saved.
	/// </summary>
	[Collection("Player")]
	public class StartTests : PlayerTest
	{
		public override void Dispose()
		{
			NetworkManager.testErrorRate = 0f;
			base.Dispose();
		}

		[Fact]
		public void SignInStepsSucceed()
		{
			UnityPlayer.Run(60);

			AuthProcessManager auth = AuthProcessManager.instance;
			Assert.True(NetworkManager.instance.isConnected);
			Assert.True(auth.isProcessed);
			Assert.False(auth.isProcessing);
			Assert.True(auth.isAllAuthSuccess);
		}

		[Fact]
		public void DeviceLoginIsSavedAndASecondRunLogsInWithIt()
		{
			UnityPlayer.Run(60);

			LoginManager login = LoginManager.instance;
			Assert.True(login.isLoggedIn);
			Guid userId = login.selfUser.userId;
			Assert.NotEqual(Guid.Empty, userId);
			UnityPlayer.Close();

			NewPlayer();
			Assert.True(LoginManager.instance.HasLastLoginInfo());
			UnityPlayer.Run(60);

			Assert.True(LoginManager.instance.isLoggedIn);
			Assert.Equal(userId, LoginManager.instance.selfUser.userId);
		}

		[Fact]
		public void ARequestAnsweredWithAnErrorCodeGivesTheCodeToItsCallback()
		{
			UnityPlayer.Run(60);
			NetworkManager.testErrorRate = 1f;
			ResponsePacket answer = null;
			NetworkErrorCode code = NetworkErrorCode.OK;

			SystemInfoRequest.Send((request, response) => { answer = response; code = response.errorCode; });

			Assert.NotNull(answer);
			Assert.Equal(NetworkErrorCode.TEST, code);
			Assert.Equal(0, NetworkManager.instance.waitingRequestCount);
		}

		[Fact]
		public void ARequestSentBeforeTheConnectionWaitsForIt()
		{
			NetworkErrorCode? answer = null;
			SystemInfoRequest.Send((request, response) => answer = response.errorCode);

			Assert.False(NetworkManager.instance.isConnected);
			Assert.Null(answer);

			UnityPlayer.Run(10);

			Assert.Equal(NetworkErrorCode.OK, answer);
		}
	}
}
