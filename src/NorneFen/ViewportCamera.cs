using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Keeps its camera drawing into the screen rect of a UI viewport, read from an overlay canvas
	/// whose world units are screen pixels.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class ViewportCamera : MonoBehaviour
	{
		public RectTransform viewport;

		private Vector3[] mCorners = new Vector3[4];

		#region UGUI Event Functions
		protected virtual void LateUpdate()
		{
			Camera camera = GetComponent<Camera>();
			if (!viewport || !camera || Screen.width <= 0 || Screen.height <= 0)
				return;

			viewport.GetWorldCorners(mCorners);
			camera.rect = Rect.MinMaxRect(mCorners[0].x / Screen.width, mCorners[0].y / Screen.height,
				mCorners[2].x / Screen.width, mCorners[2].y / Screen.height);
		}
		#endregion
	}
}
