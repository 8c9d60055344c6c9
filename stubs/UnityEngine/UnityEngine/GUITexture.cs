// Stand-in for Unity's UnityEngine.GUITexture: a component that shows a texture flat on the screen
// at its object's viewport position; the texture, tint and pixel inset are held, nothing is drawn.
namespace UnityEngine
{
	public class GUITexture : Behaviour
	{
		public Texture texture { get; set; }

		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		public Rect pixelInset { get; set; }
	}
}
