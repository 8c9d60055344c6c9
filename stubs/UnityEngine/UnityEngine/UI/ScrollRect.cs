// Stand-in for Unity's UnityEngine.UI.ScrollRect: a view that scrolls its content within its
// viewport. Nothing is laid out or dragged here: it keeps the content, the viewport and the
// scroll position (0 to 1 on each axis; the content starts at its top left, horizontal 0 and
// vertical 1).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		[SerializeField]
		RectTransform mContent;
		[SerializeField]
		RectTransform mViewport;

		Vector2 mNormalizedPosition = new Vector2(0f, 1f);

		public RectTransform content
		{
			get { return mContent; }
			set { mContent = value; }
		}

		public RectTransform viewport
		{
			get { return mViewport; }
			set { mViewport = value; }
		}

		public Vector2 normalizedPosition
		{
			get { return mNormalizedPosition; }
			set { mNormalizedPosition = value; }
		}

		public float verticalNormalizedPosition
		{
			get { return mNormalizedPosition.y; }
			set { mNormalizedPosition.y = value; }
		}
	}
}
