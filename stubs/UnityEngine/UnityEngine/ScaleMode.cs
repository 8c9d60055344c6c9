// Stand-in for Unity's UnityEngine.ScaleMode: how GUI.DrawTexture fits an image to its rectangle,
// held only.
namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill,
		ScaleAndCrop,
		ScaleToFit,
	}
}
