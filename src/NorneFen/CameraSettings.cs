/*
 * Holds settings for the required Camera, also in edit mode: an aspect ratio, a transparency sort
 * mode and an editor button flag.
 */
namespace NorneFen
{
    using UnityEngine;

    [ExecuteInEditMode][RequireComponent(typeof(Camera))]
    public class CameraSettings : MonoBehaviour
    {
        protected Camera mCamera;

        public float aspectRatio;            // 종횡비

        public TransparencySortMode transparencySortMode;

        [EditorButton("RefreshSettings", "", "", false, 0f, true, true)]
        public bool refreshSettings;


    }

}
