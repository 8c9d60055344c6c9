/*
 * Keeps a static list of live map masks in creation order, with the first one serving as the
 * default instance. pointed holds the mask currently pressed and is cleared on any release.
 * mapCamera is taken lazily from the canvas's world camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TORRILIO
{
	public class MapMask : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		private static List<MapMask> mInstances = new List<MapMask>();
		private static MapMask mPointed;

		public static List<MapMask> instances => mInstances;
		public static MapMask instance => mInstances.Count > 0 ? mInstances[0] : null;

		public static MapMask pointed => mPointed;

		public Canvas mapCanvas;
		private Camera mMapCamera;

		public Camera mapCamera
		{
			get
			{
				// Only a ScreenSpaceCamera canvas supplies a camera. Otherwise null is returned
				// and the lookup is retried on every access.
				if(!mMapCamera && mapCanvas && mapCanvas.renderMode == RenderMode.ScreenSpaceCamera) mMapCamera = mapCanvas.worldCamera;
				return mMapCamera;
			}
		}
		public Text textPointed;

		private RectTransform mRectTransform;

		public RectTransform rectTransform
		{
			get
			{
				if(!mRectTransform) mRectTransform = transform as RectTransform;
				return mRectTransform;
			}
		}

		protected virtual void Awake()
		{
			mInstances.Add(this);
		}

		protected virtual void OnDestroy()
		{
			mInstances.Remove(this);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if(EventSystem.current) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			mPointed = this;
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			// Clears the pressed mask on release.
			mPointed = null;
		}
	}
}
