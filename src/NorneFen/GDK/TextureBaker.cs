/*
 * Holds the settings for rendering a texture with a chosen camera. These include the client
 * component, output name, folder and size, camera offset and rotation, and an ordered list of
 * render passes. Each RenderOrder filters the given renderers by layer and tag, then pushes its
 * global shader colors. The prepared bake resource is kept privately and exposed read-only through
 * preparedBakeResource.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    public class TextureBaker : MonoBehaviour
    {
        [ComponentSelector( typeof( ITextureBakerClient ))]
        public MonoBehaviour          clientComponent;

        public EventDelegates1< TextureBaker >	onPreparedBakeResource = new EventDelegates1< TextureBaker >();

        public Camera                 bakeCamera;
        public string                 textureName;
        public Object                 textureFolder;
        public LayerMask              bakeCullMask;
        public bool                   releaseBakeResource = true;
        public bool                   importAsset = true;

        public int                    textureWidth = 512;
        public int                    textureHeight = 512;
        public float                  distanceScale = 1.5f;
        public Vector3                cameraOffset;
        public Vector3                cameraRotation;

        // global property settings for special rendering. ( ex : lipblending ) --------------------
        [System.Serializable]
        public class GlobalProperty {
            public string             name;
            public Color              color;

            /// <summary>
            /// Sets a global color, so every material reading this property name is affected, not
            /// one renderer.
            /// </summary>
            public void ApplyProperty(){
                Shader.SetGlobalColor( name, color );
            }
        }


        // Rendering setting per object ------------------------------------------------------------
        [System.Serializable]
        public class RenderOrder {
            public Shader                   shader;
            /// <summary>
            /// ~0 sets all 32 bits, so by default every layer passes the layer test.
            /// </summary>
            public LayerMask                layerMask = ~0;
            /// <summary>
            /// An empty tag disables the tag filter, so only the layer mask decides.
            /// </summary>
            public string                   tag = string.Empty;
            public string                   shaderTag = string.Empty;
            public List< GlobalProperty >   properties = new List< GlobalProperty >();

            public void ApplyRenderers( List< Renderer > renderers )
            {
                // Every renderer is set explicitly on or off, so state left by an earlier render
                // order is fully overwritten.
                for( int i = 0; i < renderers.Count; i++ ) {
                    Renderer renderer = renderers[i];
                    // The layer test runs first. For a renderer on layer 8 the bit is 1<<8 = 256;
                    // if the mask lacks that bit, the renderer is disabled even when its tag
                    // matches.
                    if( ( layerMask & ( 1 << renderer.gameObject.layer )) == 0 ) renderer.enabled = false;
                    else if( !string.IsNullOrEmpty(tag) && renderer.gameObject.tag != tag ) renderer.enabled = false;
                    else renderer.enabled = true;
                }

                // Global colors are pushed only after visibility is settled for this order.
                ApplyGlobalProperties();
            }

            public void ApplyGlobalProperties()
            {
                for( int i = 0; i < properties.Count; i++ ) {
                    GlobalProperty property = properties[i];
                    property.ApplyProperty();
                }
            }
        }

        [AdvancedList( "", true )]
        public List< RenderOrder >    renderOrders = new List< RenderOrder >();

        /// <summary>
        /// The `as` cast yields null when the assigned component does not implement
        /// ITextureBakerClient.
        /// </summary>
        public ITextureBakerClient client { get { return clientComponent as ITextureBakerClient; } }

        [EditorButton( "BakeTexture", "", "", false, 0f, true, true )]
        public bool                   bakeTexture;

        [EditorButton( "SetupCamera", "", "", false, 0f, true, true )]
        public bool setupCamera;

        [EditorButton( "SaveCamera", "", "", false, 0f, true, true )]
        public bool saveCamera;

        Transform                     mPreparedBakeResource;
        ITextureBakerClient           mPreparedClient;

        public Transform preparedBakeResource { get { return mPreparedBakeResource; } }
    }
}
