// Stand-in for Unity's UnityEngine.TextClipping: whether a GUI style's text may run past its
// control, held only.
namespace UnityEngine
{
	public enum TextClipping
	{
		Overflow,
		Clip,
	}
}
