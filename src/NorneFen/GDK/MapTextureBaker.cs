/*
 * Holds the settings for rendering a map into a texture: the camera and its clip plane offset, the
 * texture folder and size, a cull mask, and an ordered list of render passes. Each RenderOrder
 * pass filters a given renderer list by layer and by tag. It enables only the renderers that match
 * and disables the rest. It then pushes its named colors as global shader values, so the pass's
 * shader can read them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{    
    public class MapTextureBaker : MonoBehaviour
    {
        [Serializable]
        public class GlobalProperty
        {
            public string name;
            public Color color;

            /// <summary>
            /// Sets the color globally under this name, so any shader that reads that property sees
            /// it until another call overwrites it.
            /// </summary>
            public void ApplyProperty()
            {
                Shader.SetGlobalColor(this.name, this.color);
            }
        }

        [Serializable]
        public class RenderOrder
        {
            public Shader shader;
			/// <summary>
			/// Defaults to -1, which has every bit set, so every layer passes the mask test.
			/// </summary>
			public LayerMask layerMask = -1;
            /// <summary>
            /// An empty tag means no tag filtering.
            /// </summary>
            public string tag = String.Empty;
			public List<GlobalProperty> properties = new List<GlobalProperty>();

            /// <summary>
            /// Leaves each renderer in the list explicitly enabled or disabled, so the outcome does
            /// not depend on what an earlier pass left behind.
            /// </summary>
            public void ApplyRenderers(List<Renderer> renderers)
            {
                foreach(Renderer renderer in renderers)
                {
                    // Tests the bit for the renderer's layer; for example, layer 8 checks bit 1 <<
                    // 8 = 256 in the mask.
                    if((this.layerMask.value & (1 << renderer.gameObject.layer)) == 0)
                    {
                        renderer.enabled = false;
                        continue;
                    }
                    
                    if(!String.IsNullOrEmpty(this.tag))
                    {
                        if(renderer.gameObject.tag != this.tag)
                        {
                            renderer.enabled = false;
                            continue;
                        }
                    }

                    renderer.enabled = true;
                }

                // Globals are applied after the filtering, once per call, even when the list is
                // empty.
                this.ApplyGlobalProperties();
            }

            public void ApplyGlobalProperties()
            {
                foreach(GlobalProperty property in this.properties)
                {
                    property.ApplyProperty();
                }
            }
        }

        [ComponentSelector(typeof(IMapContainer))]
        public MonoBehaviour mapContainerComponent;
        public IMapContainer mapContainer { get { return this.mapContainerComponent as IMapContainer; } }

        public Camera mapCamera;
        public Vector2 cameraClipPlaneOffset = Vector2.zero;

        public UnityEngine.Object mapTextureFolder;
        public int mapTextureWidth = 512;
        public int mapTextureHeight = 512;
        /// <summary>
        /// For example, 512x256 gives a max of 512 and a min of 256.
        /// </summary>
        public int maxMapTextureSize { get { return Mathf.Max(this.mapTextureWidth, this.mapTextureHeight); } }
        public int minMapTextureSize { get { return Mathf.Min(this.mapTextureWidth, this.mapTextureHeight); } }

        public LayerMask mapCullMask;
        
        [AdvancedList("", true)]
        public List<RenderOrder> renderOrders = new List<RenderOrder>();

        public bool setClearFlag;
        [EditorButton("MakeMapTexture")]
        public bool makeMapTexture;
    }
}
