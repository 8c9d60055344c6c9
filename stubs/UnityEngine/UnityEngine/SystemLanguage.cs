// Stand-in for Unity's UnityEngine.SystemLanguage: the languages the scripts name.
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Japanese = 22,
		Korean = 23,
		Spanish = 34,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42,
	}
}
