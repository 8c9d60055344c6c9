// Stand-in for Unity's UnityEngine.GUILayoutOption: a size or stretch asked of a GUILayout
// control (GUILayout.Width, Height, ExpandWidth), held only: nothing is laid out.
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal enum Type
		{
			Width,
			Height,
			ExpandWidth,
		}

		internal readonly Type type;
		internal readonly object value;

		internal GUILayoutOption(Type type, object value)
		{
			this.type = type;
			this.value = value;
		}
	}
}
