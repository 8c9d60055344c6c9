/*
 * Checks LogSampleCommand's console commands. The constructor resets the player, points persistent
 * data at a temp folder for this process, empties the console and adds the component. It then runs
 * one frame, after which the start-up output is already in the console. The tests read the console
 * entries, or call ExecuteCommand and check the text it returns.
 */
using System;
using System.IO;
using System.Linq;
using Pelnevel.Console;
using Pelnevel.Logging.Samples;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// LogSampleCommand registers its commands on Awake and runs four of them on Start, logging
	/// their results to the console; the commands run by name in any case, by argument count.
	/// </summary>
	[Collection("Player")]
	public class LogSampleCommandTests
	{
		readonly LogSampleCommand mSample;

		public LogSampleCommandTests()
		{
			UnityPlayer.Reset();
			// A folder named after the process id keeps separate test processes from sharing saved
			// data.
			UnityPlayer.persistentDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Environment.ProcessId);
			GConsole.ClearAll();

			mSample = new GameObject("Sample").AddComponent<LogSampleCommand>();
			// Set before the first frame, so the Show run at start prints it.
			mSample.message = "ready";
			UnityPlayer.RunFrame();
		}

		[Fact]
		public void StartLogsTheResultsOfItsCommands()
		{
			string[] logged = GConsole.entries.Select(e => e.message).ToArray();

			Assert.Equal(4, logged.Length);
			Assert.StartsWith("Commands:", logged[0]);
			Assert.Contains("Hello <String param> - Print a hello text with a name", logged[0]);
			Assert.Contains("Show - Show current message", logged[0]);
			Assert.Equal("Hi, this is result from Hello command", logged[1]);
			Assert.Equal("Hi Mary, have a nice day", logged[2]);
			Assert.Equal("Message: ready", logged[3]);
		}

		[Fact]
		public void CommandsMatchTheirNameInAnyCase()
		{
			// Changed after start, so Show must read the current message.
			mSample.message = "changed";

			Assert.Equal("Hi Ann, have a nice day", GConsoleCommands.ExecuteCommand("HELLO Ann"));
			Assert.Equal("Message: changed", GConsoleCommands.ExecuteCommand("sHoW"));
		}

		[Fact]
		public void WrongArgumentCountOrNameRunsNothing()
		{
			Assert.StartsWith("Command 'Show' takes 0 arguments, not 1", GConsoleCommands.ExecuteCommand("show now"));
			Assert.StartsWith("Command 'Hello' takes 0 or 1 arguments, not 2", GConsoleCommands.ExecuteCommand("hello Mary Ann"));
			Assert.StartsWith("Unknown command 'shout'", GConsoleCommands.ExecuteCommand("shout"));
		}
	}
}
