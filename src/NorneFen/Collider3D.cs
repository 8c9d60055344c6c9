/*
 * Detects a mouse-button press on this collider and hands the press to the nearest collider hit.
 * Each instance raycasts in Update and joins a static per-frame list, and the first instance to
 * add in a frame clears it. In LateUpdate the first hit instance to run sorts the list by hit
 * distance and dispatches it, while the static frame stamp stops the others repeating the work.
 * Because every Update runs before any LateUpdate, all hits of a frame are gathered before the
 * sort.
 */
using UnityEngine;
using NorneFen.UI;
using System.Collections.Generic;

namespace NorneFen
{
	[RequireComponent(typeof(Collider))]
	public class Collider3D : MonoBehaviour
    {
		public Camera		    camera;
		public string		    cameraTag		= "MainCamera";
		public int			    button;

        public int              updateFrameCount { get; protected set; }
        public int              lateUpdateFrameCount { get; protected set; }
        public static EventDelegates1<List<Collider3D>> onClickedCollider = new EventDelegates1<List<Collider3D>>();

        public new Collider     collider { get; private set; }
        static List<Collider3D> mColliderList       = new List<Collider3D>();
        static int              sListFrameCount     = -1;
        static int              sLateFrameCount     = -1;
        public float            distance { get; private set; }

        protected virtual void  Awake()
        {
            collider            = GetComponent<Collider>();
        }

		protected virtual void	Update()
		{
            // Reset each frame, so distance holds a hit distance only in a frame where this
            // collider was clicked.
            distance            = -1;

			if (false == Input.GetMouseButtonDown(button))
				return;

            if (UIManager.isPointedUI)
                return;

            CheckCamera();
            if (!camera)
                return;
            
            Ray ray     = camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit raycastHit;
            if (false == collider.Raycast(ray, out raycastHit, float.MaxValue))
                return;
        
            // 상위 CanvasGroup의 Interactable 체크
            CanvasGroup canvasGroup = UnityUtil.FindInParents<CanvasGroup>(transform);
            if (canvasGroup)
            {
                // An enclosing CanvasGroup stops the click unless it both blocks raycasts and is
                // interactable; with no CanvasGroup the click goes on.
                if (!(canvasGroup.blocksRaycasts && canvasGroup.interactable))
                    return;
            }
        
            distance = raycastHit.distance;

            if (sListFrameCount != Time.frameCount)
            {
                sListFrameCount = Time.frameCount;
                mColliderList.Clear();
            }
            updateFrameCount = Time.frameCount;
            // The list field is shared, so every collider hit this frame joins one list.
            mColliderList.Add(this);
        }

        protected virtual void LateUpdate()
        {
            // Skips when this collider was not hit this frame, or when another hit instance
            // already dispatched this frame.
            if (updateFrameCount != Time.frameCount || sLateFrameCount == Time.frameCount)
                return;
            sLateFrameCount = Time.frameCount;
            lateUpdateFrameCount = Time.frameCount;

            // Sorts with this instance's CompareCollider, ascending by distance: hits at 5 and 2
            // end as 2, 5, so index 0 is the nearest and only its OnClickedCollider runs.
            mColliderList.Sort(CompareCollider);
            if (mColliderList.Count > 0)
            {
                mColliderList[0].OnClickedCollider(mColliderList);
                onClickedCollider.Invoke(mColliderList);
            }
        }

		protected virtual int CompareCollider(Collider3D c1, Collider3D c2)
		{
            if (c1.distance > c2.distance)
                return 1;
            if (c1.distance < c2.distance)
                return -1;
            return 0;
        }

        protected virtual void  OnClickedCollider(List<Collider3D> colliderList)
        {
        }

		public void	CheckCamera()
		{
			// Looks the camera up by tag only while none is set, so a missing tagged camera is
			// searched for again on each click.
			if (false == camera && false == string.IsNullOrEmpty(cameraTag))
			{
				GameObject camObj = GameObject.FindGameObjectWithTag(cameraTag);
				if (camObj)
					camera = camObj.GetComponent<Camera>();
			}
		}
    }
}
