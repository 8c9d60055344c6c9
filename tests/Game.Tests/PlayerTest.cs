using System;
using System.IO;
using Play;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// A test of the game as the start plays it: each test begins a new player with a data folder
	/// of its own and the start's content loaded, and plays it with the player's input.
	/// </summary>
	public abstract class PlayerTest : IDisposable
	{
		readonly string mDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Guid.NewGuid());

		protected PlayerTest()
		{
			NewPlayer();
		}

		public virtual void Dispose()
		{
			UnityPlayer.Reset();
			Directory.Delete(mDataPath, true);
		}

		/// <summary>A new run of the player, with what the last runs kept on the device.</summary>
		protected void NewPlayer(string firstScene = FirstScene.Name)
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = mDataPath;
			FirstScene.Load(firstScene);
		}

		/// <summary>Plays the lines and returns what the player printed meanwhile.</summary>
		protected static string Play(int frames, params string[] lines)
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

		/// <summary>Frames pass until the condition holds, at most the count.</summary>
		protected static bool PlayUntil(Func<bool> condition, int frames)
		{
			for (int played = 0; played < frames && !condition(); played += 10)
				Play(10);
			return condition();
		}

		/// <summary>The server that the game connects to from here on.</summary>
		protected static T ConnectTo<T>() where T : NorneFen.Network.ClientDummy
		{
			NorneFen.Network.NetworkManager network = NorneFen.Network.NetworkManager.instance;
			T server = network.gameObject.AddComponent<T>();
			network.apis.Add(server);
			network.clientType = server.clientType;
			network.ConnectToServer();
			return server;
		}

		/// <summary>Into the town with a new character named.</summary>
		protected static string EnterTown()
		{
			return Play(600, "tap BtnServer", "type InputField Heroine", "tap OK", "wait 120");
		}

		/// <summary>
		/// Into the town with a new character named, its tutorial skipped and the help it opens
		/// closed, then the gold tournament's help, which the town opens once it can start.
		/// </summary>
		protected static string EnterTownPastTutorial()
		{
			return Play(900, "tap BtnServer", "type InputField Heroine", "tap OK", "tap BtnSkip", "tap DlgHelp(Clone)/BtnClose", "wait 10", "tap DlgHelp(Clone)/BtnClose", "wait 60");
		}
	}
}
