// Stand-in for Unity's UnityEngine.Canvas: the root of a UI, drawn over the screen, in front of a
// camera or in the world. Nothing is drawn here: it keeps how and through which camera it would
// be drawn, and its scale factor.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		RenderMode mRenderMode = RenderMode.ScreenSpaceOverlay;
		Camera mWorldCamera;
		float mScaleFactor = 1f;

		public RenderMode renderMode
		{
			get { return mRenderMode; }
			set { mRenderMode = value; }
		}

		/// <summary>The camera that draws a screen space camera or world space canvas.</summary>
		public Camera worldCamera
		{
			get { return mWorldCamera; }
			set { mWorldCamera = value; }
		}

		public float scaleFactor
		{
			get { return mScaleFactor; }
			set { mScaleFactor = value; }
		}

		/// <summary>
		/// The pixels the canvas covers: the screen, or the pixels of its camera for a screen space
		/// camera canvas; a world space canvas covers its own rect at its scale factor.
		/// </summary>
		public Rect pixelRect
		{
			get
			{
				if (mRenderMode == RenderMode.WorldSpace)
				{
					RectTransform rect = transform as RectTransform;
					Vector2 size = rect != null ? rect.rect.size * mScaleFactor : Vector2.zero;
					return new Rect(0f, 0f, size.x, size.y);
				}

				if (mRenderMode == RenderMode.ScreenSpaceCamera && mWorldCamera != null)
					return new Rect(0f, 0f, mWorldCamera.pixelWidth, mWorldCamera.pixelHeight);

				return new Rect(0f, 0f, Screen.width, Screen.height);
			}
		}
	}
}
