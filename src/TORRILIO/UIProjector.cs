using UnityEngine;

namespace TORRILIO
{
	/// <summary>
	/// Keeps a UI element over a world object: every frame it is placed where the target (plus
	/// offset) appears through the world camera, at its own depth in front of the UI camera. Without
	/// a UI camera the screen position is used, as on an overlay canvas.
	/// </summary>
	public class UIProjector : MonoBehaviour
	{
		public Transform target;
		public Vector3 offset = Vector3.zero;
		public Camera worldCamera;
		public Camera uiCamera;

		protected virtual void LateUpdate()
		{
			ProjectObject();
		}

		public void ProjectObject()
		{
			if (!target)
				return;

			Camera camera = worldCamera ? worldCamera : Camera.main;
			if (!camera)
				return;

			Vector3 screenPosition = camera.WorldToScreenPoint(target.position + offset);
			if (uiCamera)
			{
				screenPosition.z = uiCamera.WorldToScreenPoint(transform.position).z;
				transform.position = uiCamera.ScreenToWorldPoint(screenPosition);
			}
			else
			{
				screenPosition.z = 0f;
				transform.position = screenPosition;
			}
		}

		/// <summary>
		/// Places the element while the editor is not playing, when no frame runs LateUpdate.
		/// </summary>
		public void ProjectObject_Editor()
		{
			ProjectObject();
		}
	}
}
