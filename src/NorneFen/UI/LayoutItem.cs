/*
 * One named layout snapshot: Save rebuilds its three lists from the Layout's current camera,
 * transform and rect-transform lists, and Apply restores the cameras, then the transforms, then
 * the rect transforms.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.UI
{
	[System.Serializable]
	public class LayoutItem
	{
		public string layoutName;

		public List<LayoutCamera> cameras = new List<LayoutCamera>();
		public List<LayoutTransform> transforms = new List<LayoutTransform>();
		public List<LayoutRectTransform> rectTransforms = new List<LayoutRectTransform>();

		public void Save(Layout layout)
		{
			// Each list is cleared before refilling, so a resave replaces the entries instead of
			// appending. Entries for null references are still kept; their Save and Apply do
			// nothing.
			cameras.Clear();
			for (int i = 0; i < layout.layoutCameras.Count; i++)
			{
				cameras.Add(new LayoutCamera(layout.layoutCameras[i]));
			}

			transforms.Clear();
			for (int i = 0; i < layout.layoutTransforms.Count; i++)
			{
				transforms.Add(new LayoutTransform(layout.layoutTransforms[i]));
			}

			rectTransforms.Clear();
			for (int i = 0; i < layout.layoutRectTransforms.Count; i++)
			{
				rectTransforms.Add(new LayoutRectTransform(layout.layoutRectTransforms[i]));
			}
		}

		public void Apply()
		{
			for (int i = 0; i < cameras.Count; i++)
			{
				cameras[i].Apply();
			}
			for (int i = 0; i < transforms.Count; i++)
			{
				transforms[i].Apply();
			}
			for (int i = 0; i < rectTransforms.Count; i++)
			{
				rectTransforms[i].Apply();
			}
		}
	}
}
