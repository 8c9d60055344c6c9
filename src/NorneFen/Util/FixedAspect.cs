using UnityEngine;

namespace NorneFen.Util
{
    /// <summary>
    /// Changes only the Y and Z scale to follow the camera aspect, using the X scale as base.
    /// </summary>
    public class FixedAspect : MonoBehaviour
    {
        public Camera camera;
        Transform mTransform;

        int mScreenWidth;
        int mScreenHeight;

        public float aspect = 1;

        void Start()
        {
            if (!camera) camera = Camera.main;
            mTransform = transform;
            mScreenWidth = Screen.width;
            mScreenHeight = Screen.height;

            // At start Y and Z are divided by the aspect, the same as on resize,
            // so the two paths give the same scales.
            mTransform.localScale = new Vector3(mTransform.localScale.x, mTransform.localScale.x / camera.aspect, mTransform.localScale.x / camera.aspect);
        }

        void Update()
        {
            // Rescales only when the screen size actually changes.
            if (mScreenWidth != Screen.width || mScreenHeight != Screen.height)
            {
                mScreenWidth = Screen.width;
                mScreenHeight = Screen.height;

                mTransform.localScale = new Vector3(mTransform.localScale.x, mTransform.localScale.x / camera.aspect, mTransform.localScale.x / camera.aspect);
            }
        }
    }
}
