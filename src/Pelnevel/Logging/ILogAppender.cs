/*
 * Sink contract: Initialize receives a GLogger, Log receives GLogItem values, Shutdown ends it.
 */
namespace Pelnevel.Logging
{
	public interface ILogAppender
	{
		void Initialize(GLogger logger);
		void Log(GLogItem item);
		void Shutdown();
	}
}
