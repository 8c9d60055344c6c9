using System;
using System.IO;
using System.Linq;
using Pelnevel.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>GLogger hands each item to its appenders; the file appender writes it as one line.</summary>
	[Collection("Player")]
	public class GLoggerTests
	{
		public GLoggerTests()
		{
			UnityPlayer.Reset();
			UnityPlayer.persistentDataPath = Path.Combine(Path.GetTempPath(), "Game.Tests-" + Environment.ProcessId);
		}

		static string[] LogTo(string fileName, Action<GLogger> log)
		{
			GLogger logger = new GLogger();
			FileAppender appender = new FileAppender(fileName + "-" + Guid.NewGuid().ToString("N"));
			logger.AddAppender(appender);
			log(logger);
			logger.Dispose();
			return File.ReadAllLines(appender.fileFullPath);
		}

		[Fact]
		public void FileAppenderWritesTheFormattedLine()
		{
			string[] lines = LogTo("format", logger => logger.Info("Sender", "hello file"));

			// The class name padded to 19, the 21-character time stamp and a space, the type padded to 7.
			string line = lines.Single(l => l.EndsWith("hello file"));
			Assert.Matches(@"^\[Sender\] {11}.{21} Info {3}hello file$", line);
		}

		[Fact]
		public void DisabledTypeIsNotWritten()
		{
			string[] lines = LogTo("filter", logger =>
			{
				logger.SetEnable(GLogType.Debug, false);
				logger.Debug("Sender", "hidden");
				logger.Warn("Sender", "shown");
			});

			Assert.DoesNotContain(lines, l => l.Contains("hidden"));
			Assert.Contains(lines, l => l.EndsWith("shown"));
		}
	}
}
