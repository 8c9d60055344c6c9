// Stand-in for Unity's UnityEngine.GUIUtility: GUI helpers, here the system clipboard, which this
// player keeps to itself: what is copied can be read back, and no other program sees it.
namespace UnityEngine
{
	public static class GUIUtility
	{
		public static string systemCopyBuffer { get; set; } = string.Empty;
	}
}
