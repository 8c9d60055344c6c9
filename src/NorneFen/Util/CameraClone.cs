/*
 * Makes the Camera on this object follow a source camera's viewport rect, clip planes, field of
 * view and orthographic settings. These are copied on each LateUpdate, in edit mode too.
 */
using UnityEngine;

namespace NorneFen.Util
{

    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    public class CameraClone : MonoBehaviour
    {
        public Camera sourceCamera;
        public Camera cloneCamera;
        
        protected virtual void Awake()
        {
            if (!this.cloneCamera)
            {
                this.cloneCamera = this.GetComponent<Camera>();
            }
        }

        protected virtual void LateUpdate()
        {
            // The clone is fetched again here as well, so a reference cleared after Awake is
            // restored before copying.
            if (!this.cloneCamera)
            {
                this.cloneCamera = this.GetComponent<Camera>();
            }
            // Without a source nothing is copied, and the clone keeps its own settings.
            if (!this.sourceCamera)
            {
                return;
            }

            // Each property is written only when it differs, so unchanged values are not
            // reassigned every frame. Float values are compared exactly.
            if (this.cloneCamera.rect != this.sourceCamera.rect)
            {
                this.cloneCamera.rect = this.sourceCamera.rect;
            }
            if (this.cloneCamera.nearClipPlane != this.sourceCamera.nearClipPlane)
            {
                this.cloneCamera.nearClipPlane = this.sourceCamera.nearClipPlane;
            }
            if (this.cloneCamera.farClipPlane != this.sourceCamera.farClipPlane)
            {
                this.cloneCamera.farClipPlane = this.sourceCamera.farClipPlane;
            }
            if (this.cloneCamera.fieldOfView != this.sourceCamera.fieldOfView)
            {
                this.cloneCamera.fieldOfView = this.sourceCamera.fieldOfView;
            }
            if (this.cloneCamera.orthographic != this.sourceCamera.orthographic)
            {
                this.cloneCamera.orthographic = this.sourceCamera.orthographic;
            }
            // orthographicSize is copied whether or not the source is orthographic.
            if (this.cloneCamera.orthographicSize != this.sourceCamera.orthographicSize)
            {
                this.cloneCamera.orthographicSize = this.sourceCamera.orthographicSize;
            }        
        }
    }

}
