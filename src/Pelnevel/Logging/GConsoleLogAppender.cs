/*
 * Picks a color from the log type (gray for Debug, yellow for Warn, red for Error, Fatal and
 * Except, white for the rest) and passes the item to GConsole.Log.
 */
using Pelnevel.Console;
using UnityEngine;

namespace Pelnevel.Logging
{
	public class GConsoleLogAppender : BaseLogAppender
	{
		public GConsoleLogAppender()
		{
			
		}
		
		public override void Log (GLogItem item)
		{
			Color color = Color.white;
			switch(item.logType)
			{
			case GLogType.Debug:
				color = Color.grey;
				break;
			case GLogType.Warn:
				color = Color.yellow;
				break;
			case GLogType.Error:
			case GLogType.Fatal:
			case GLogType.Except:
				color = Color.red;
				break;
			}
			GConsole.Log(item, color);
		}
	}
}
