// Stand-in for Unity's UnityEngine.GUILayoutUtility: reserves room in the automatic GUI layout.
// Nothing is laid out, so the rectangle has the size asked for at the origin.
namespace UnityEngine
{
	public static class GUILayoutUtility
	{
		public static Rect GetRect(float width, float height)
		{
			return new Rect(0f, 0f, width, height);
		}
	}
}
