namespace TORRILIO
{
	/// <summary>
	/// Flags of the scene tools: set while a tool plays a scene outside the game's own start, and
	/// while it plays in test mode. Both are off in the game.
	/// </summary>
	public static class SceneTool
	{
		public static bool isPlaying = false;
		public static bool isTestMode = false;
	}
}
