// Stand-in for Unity's UnityEngine.UI.Image: a UI element that shows a sprite, whole or filled
// in part (a gauge or a clock). It keeps the sprite and how it is filled.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3,
		}

		[SerializeField]
		Sprite mSprite;
		[SerializeField]
		Type mType = Type.Simple;
		[SerializeField]
		float mFillAmount = 1f;
		[SerializeField]
		bool mFillClockwise = true;

		public Sprite sprite
		{
			get { return mSprite; }
			set { mSprite = value; }
		}

		public Type type
		{
			get { return mType; }
			set { mType = value; }
		}

		/// <summary>How much of a filled image shows, from 0 to 1.</summary>
		public float fillAmount
		{
			get { return mFillAmount; }
			set { mFillAmount = Mathf.Clamp01(value); }
		}

		public bool fillClockwise
		{
			get { return mFillClockwise; }
			set { mFillClockwise = value; }
		}
	}
}
