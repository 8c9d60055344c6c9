/*
 * Editor debug helper that activates itself and turns on the referenced SceneRes's map-baker
 * camera, tagging it as the main camera and overwriting its culling mask.
 */
using UnityEngine;
using NorneFen;
using NorneFen.Network;
using ExitGames.Client.Photon;

namespace TORRILIO
{
    public class SceneResDebug : MonoBehaviour
    {
        public SceneRes sceneRes;
        [EditorButton("RunTest")]
        public bool runTest;
        public void RunTest ()
        {
            gameObject.SetActive (true);
            // Without a map baker only this object is activated.
            if (sceneRes.mapBaker)
            {
                sceneRes.mapBaker.mapCamera.gameObject.SetActive (true);
                // The tag lets Camera.main resolve to this camera.
                sceneRes.mapBaker.mapCamera.gameObject.tag = "MainCamera";
                sceneRes.mapBaker.mapCamera.cullingMask = 65535;
            }
        }
        protected virtual void OnDrawGizmos ()
        {
            if (!sceneRes)
                return;
        }
    }
}
