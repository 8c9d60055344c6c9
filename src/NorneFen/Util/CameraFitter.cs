/*
 * Scales this transform by the on-screen distance between its own position (through fitCamera) and
 * a sizer point (through sizerCamera), relative to screen height. Fit runs in Start and then every
 * frame, or only when the screen size changes if updateAlways is off.
 */
namespace NorneFen.Util
{

    using UnityEngine;

    [ExecuteInEditMode]
    public class CameraFitter : MonoBehaviour
    {
        public Camera fitCamera;
        public Camera sizerCamera;
        public Transform sizerPoint;
        
        public Vector2 sizeScale = new Vector2(2f, 2f);
        public Vector2 fitScale = new Vector2(1f, 1f);

        public bool updateAlways = true;

        int mScreenWidth;
        int mScreenHeight;
        Transform mTransform;

        protected virtual void Awake()
        {
            mTransform = this.transform;
        }

        protected virtual void Start()
        {
            if (!this.fitCamera)
            {
                this.fitCamera = UnityUtil.FindInParents<Camera>(this.transform);
            }
            Fit();
        }

        protected virtual void Update()
        {
            // With updateAlways set, Update refits every frame; otherwise only when the screen
            // size changes.
            if (updateAlways || mScreenWidth != Screen.width || mScreenHeight != Screen.height)
            {
                Fit();
            }
        }

        protected virtual void Fit()
        {
            // Screen size is stored before the early return, so a missing sizer does not force a
            // refit every frame.
            mScreenWidth = Screen.width;
            mScreenHeight = Screen.height;

            if (!sizerCamera || !sizerPoint)
                return;

            var sp = sizerCamera.WorldToScreenPoint(sizerPoint.position);
            var cp = fitCamera.WorldToScreenPoint(mTransform.position);
            sp.z = 0f;
            cp.z = 0f;

            // Depth is zeroed so only pixel distance counts. For example, 540 px on a 1080 px
            // screen with sizeScale.x 2 gives a scale of 1.
            var hpct = Vector3.Distance(sp, cp) / mScreenHeight * sizeScale.x;
            mTransform.localScale = new Vector3(hpct, hpct, 1f);
        }
    }

}
