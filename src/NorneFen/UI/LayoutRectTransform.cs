/*
 * Captures a RectTransform's pivot, anchors, anchored position and size delta, and writes them
 * back on Apply; a missing target makes Save and Apply do nothing.
 */
using UnityEngine;

namespace NorneFen.UI
{
	[System.Serializable]
	public class LayoutRectTransform : ILayoutControl
	{
		public RectTransform transform;
		public Vector2 pivot;
		public Vector2 anchorMax;
		public Vector2 anchorMin;
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;

		public LayoutRectTransform(RectTransform transform)
		{
			this.transform = transform;
			Save();
		}

		public void Save()
		{
			if (!transform) return;

			pivot = transform.pivot;
			anchorMax = transform.anchorMax;
			anchorMin = transform.anchorMin;
			anchoredPosition = transform.anchoredPosition;
			sizeDelta = transform.sizeDelta;
		}

		public void Apply()
		{
			if (!transform) return;

			// anchoredPosition and sizeDelta are measured against the anchors and pivot, which are
			// set first.
			transform.pivot = pivot;
			transform.anchorMax = anchorMax;
			transform.anchorMin = anchorMin;
			transform.anchoredPosition = anchoredPosition;
			transform.sizeDelta = sizeDelta;
		}
	}
}
