/*
 * Holds one camera's viewport rect, captured on construction and Save and written back by Apply;
 * both skip a missing camera.
 */
using UnityEngine;

namespace NorneFen.UI
{
	[System.Serializable]
	public class LayoutCamera : ILayoutControl
	{
		public Camera camera;
		public Rect rect;

		public LayoutCamera(Camera camera)
		{
			this.camera = camera;
			Save();
		}

		public void Save()
		{
			if (!camera) return;

			rect = camera.rect;
		}

		public void Apply()
		{
			if (!camera) return;

			camera.rect = rect;
		}
	}
}
