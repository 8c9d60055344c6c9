/*
 * Keeps a camera's local position so it can be restored: SetupCamera parents the camera and
 * applies the stored position and clip planes, and SaveCamera copies the current local position
 * back.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    [System.Serializable]
    public class PictureCameraInfo
    {
        public string                   textureName;
        public Vector3                  position;

        public void SetupCamera( Camera camera, Transform parent )
        {
            camera.transform.SetParent( parent );
            camera.transform.localPosition = position;

            // A negative near plane lets an orthographic camera render geometry up to 100 units
            // behind it.
            if( camera.orthographic ){
                camera.nearClipPlane = -100;
                camera.farClipPlane = 100;
            }else{
                camera.nearClipPlane = 0.1f;
                camera.farClipPlane = 100;
            }
        }

        public void SaveCamera( Camera camera )
        {
            position = camera.transform.localPosition;
        }
    }
}
