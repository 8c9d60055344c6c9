// Stand-in for Unity's UnityEngine.QualitySettings: the quality levels of the player (the six
// that a new Unity project has) and the one in use, the highest at start.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static readonly string[] sNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int sLevel = sNames.Length - 1;

		public static string[] names
		{
			get { return (string[])sNames.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return sLevel;
		}

		/// <summary>A level outside the list is clamped to it.</summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			sLevel = Mathf.Clamp(index, 0, sNames.Length - 1);
		}
	}
}
