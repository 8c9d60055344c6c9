/*
 * Declares a lightmapping component with an autoCompress flag, editor-button fields paired with
 * the Bake and CompressLightmaps methods, an overridable OnEndBake hook and a private per-texture
 * CompressLightmap helper.
 */
using UnityEngine;
using NorneFen.UI;
using System.Runtime.CompilerServices;

namespace NorneFen.Util
{
    public class Lightmapper : MonoBehaviour
    {
        public bool autoCompress = true;
        [EditorButton("Bake")]
        public bool bake;
        [EditorButton("CompressLightmaps")]
        public bool compressLightmaps;

        public void Bake()
        {
        }

        protected virtual void OnEndBake()
        {
        }

        public void CompressLightmaps()
        {
        }

        private void CompressLightmap(Texture2D lightmap)
        {
        }
    }
}
