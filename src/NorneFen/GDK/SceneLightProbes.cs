/*
 * Holds a SceneRes, a light probe group and a probe offset, default (2, 1, 2), with two editor
 * buttons. Awake fills an unassigned group from children only when not playing.
 */
using UnityEngine;

namespace NorneFen.GDK
{
    public class SceneLightProbes : MonoBehaviour
    {
        public SceneRes sceneRes;
        public LightProbeGroup lightProbeGroup;

        [EditorButton("SetupLightProbes")]
        public bool setupLightProbes;

        [EditorButton("ClearLightProbes")]
        public bool clearLightProbes;

        public Vector3 lightProbesOffset = new Vector3(2, 1, 2);

        protected virtual void Awake()
        {
            if (!Application.isPlaying && !lightProbeGroup)
            {
                lightProbeGroup = GetComponentInChildren<LightProbeGroup>();
            }
        }
    }
}
