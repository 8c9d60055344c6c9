// Stand-in for Unity's UnityEngine.Sprite: a rectangle of a texture with a pivot, as the UI
// images show it. Sprite.Create makes one.
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		Texture2D mTexture;
		Rect mRect;
		Vector2 mPivot;

		Sprite()
		{
			UnityPlayer.Register(this);
		}

		/// <summary>pivot is given relative to the rectangle (0.5, 0.5 for its centre) and kept in pixels.</summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.mTexture = texture;
			sprite.mRect = rect;
			sprite.mPivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			return sprite;
		}

		public Texture2D texture
		{
			get { return mTexture; }
		}

		public Rect rect
		{
			get { return mRect; }
		}

		public Vector2 pivot
		{
			get { return mPivot; }
		}
	}
}
