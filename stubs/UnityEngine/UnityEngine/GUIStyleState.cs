// Stand-in for Unity's UnityEngine.GUIStyleState: the look of a GUI style in one state of its
// control, here its background image, held only.
using System;

namespace UnityEngine
{
	[Serializable]
	public class GUIStyleState
	{
		public Texture2D background;
	}
}
