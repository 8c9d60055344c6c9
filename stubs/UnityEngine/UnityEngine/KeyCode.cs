// Stand-in for Unity's UnityEngine.KeyCode: the keys the scripts ask about, with Unity's numbers.
namespace UnityEngine
{
	public enum KeyCode
	{
		Return = 13,
		Escape = 27,
		RightShift = 303,
		LeftShift = 304,
	}
}
