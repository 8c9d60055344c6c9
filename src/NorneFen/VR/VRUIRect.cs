/*
 * Sizes a RectTransform so its UI spans a fixed viewing angle. The anchors are centred, and their
 * width and height are the fractions that uiAngle makes of the camera's field-of-view pair. That
 * pair is read in OnEnable, optionally written back to the camera, and polled every frame, and the
 * anchors are rebuilt only when it changes. Awake must first find the canvas and the
 * RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.VR
{
    public class VRUIRect : MonoBehaviour
    {
        /// <summary>
        /// Canvas has VRUIRect component.
        /// </summary>
        public Canvas canvas;
        /// <summary>
        /// Optional label that shows the current fov pair.
        /// </summary>
        public Text textDebug;

        /// <summary>
        /// Change camera fov if true.
        /// </summary>
        public bool changeCameraFov = true;
        /// <summary>
        /// You can change uiAngle.
        /// 
        /// UI size is determined by entering the camera's fov and uiAngle(x, y).
        /// 
        /// ex) 
        /// camera fov(x, y) = 105, 113.1
        /// UI uiAngle(x, y) = 40, 25
        /// 
        /// 40 / 105 = 0.38    0.38f / 2 = 0.19 (0.5 - 0.19) = 0.31, (0.5 + 0.19) = 0.69 -> (0.31, 0.31, 0.69, 0.69)
        /// 25 / 131 = 0.19    0.19f / 2 = 0.095 (0.5 - 0.095) = 0.405, (0.5 + 0.095) = 0.595 -> (0.405, 0.405, 0.595, 0.595)
        /// 
        /// anchorMin = (0.31f, 0.405f);
        /// anchorMax = (0.69f, 0.595f);
        /// 
        /// </summary>
        public Vector2 uiAngle = new Vector2(40f, 25f);

        /// <summary>
        /// The fov pair the anchors were last built from; Update compares against it to detect
        /// changes.
        /// </summary>
        private Vector2 mCameraFov;
        private RectTransform mRectTransform;

        protected virtual void Awake()
        {
            // Falls back to the nearest Canvas on this object or a parent.
            if (!canvas)
                canvas = GetComponentInParent<Canvas>();

            // UpdateRect needs this, so the component must sit on a RectTransform.
            mRectTransform = GetComponent<RectTransform>();
        }

        protected virtual void OnEnable()
        {
            mCameraFov = GetCameraFov();

            if (textDebug)
                textDebug.text = "FOV : " + mCameraFov.ToString();

            //camera property setting
            if (changeCameraFov)
                SetupCamera();

            UpdateRect();
        }

        public Vector2 GetCameraFov()
        {
            // Returns zero when no canvas or camera is available.
            if (!canvas || !canvas.worldCamera)
                return Vector2.zero;

            float h = canvas.worldCamera.fieldOfView;
            // The second component is fieldOfView divided by aspect; e.g. 60 with aspect 1.5 gives
            // (60, 40).
            return new Vector2(h, h / canvas.worldCamera.aspect);
        }

        protected virtual void SetupCamera()
        {
            if (!canvas || !canvas.worldCamera)
                return;

            canvas.worldCamera.fieldOfView = mCameraFov.x;
            canvas.worldCamera.aspect = mCameraFov.x / mCameraFov.y;
        }

        protected virtual void Update()
        {
            if (!canvas || !canvas.worldCamera)
                return;

            Vector2 angle = GetCameraFov();
            if (angle != mCameraFov)
            {
                mCameraFov = angle;

                //update rect
                UpdateRect();

                if (textDebug)
                    textDebug.text = "FOV : " + mCameraFov.ToString();
            }
        }

        public void UpdateRect()
        {
            if (!canvas || !canvas.worldCamera)
                return;

            // With uiAngle (40, 25) and fov (60, 40), h is 0.667 and v 0.625, so the anchors run
            // from (0.333, 0.1875) to (0.667, 0.8125), centred on 0.5; an angle wider than the fov
            // pushes the anchors past the 0 to 1 range.
            float h = uiAngle.x / mCameraFov.x;
            float v = uiAngle.y / mCameraFov.y;

            mRectTransform.anchorMin = new Vector2(0.5f - h / 2, 0.5f - v / 2);
            mRectTransform.anchorMax = new Vector2(0.5f + h / 2, 0.5f + v / 2);
        }
    }
}
