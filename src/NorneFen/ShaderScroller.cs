/*
 * Provides a struct that caches the id from Shader.PropertyToID, and a component that scrolls two
 * global shader floats. In play mode the component adds rate times frame time to an offset each
 * frame and writes both axes as global floats.
 */
using UnityEngine;

namespace NorneFen
{
    // Type-safe wrapper for Shader.PropertyToID()
    public struct ShaderPropertyId {

        private string             mPropertyName;
        private int                mPropertyId;

        public ShaderPropertyId( string propertyName )
        {
            mPropertyName = propertyName;
            // An id of 0 means not looked up yet; propertyId resolves it on first read.
            mPropertyId = 0;
        }

        public string propertyName {
            get { return mPropertyName; }
            set {
                // Assigning the same name keeps the cached id; a new name is resolved immediately.
                if( mPropertyName == value ) return;
                mPropertyName = value;
                mPropertyId = Shader.PropertyToID( mPropertyName );
            }
        }

        public int propertyId {
            get {
                if( mPropertyId == 0 ) mPropertyId = Shader.PropertyToID( propertyName );
                return mPropertyId;
            }
        }
    }

    [ExecuteInEditMode]
    public class ShaderScroller : MonoBehaviour {

        public Vector2             uvAnimationRate = new Vector2( 0.1f, 0 );
        public string              parameterNameX = "_FlowX";
        public string			   parameterNameY = "_FlowY";

        Vector2 uvOffset = Vector2.zero;

        void Awake()
        {
            // Both globals start at 0, so the scroll begins from a known offset.
            Shader.SetGlobalFloat( parameterNameX, 0 );
            Shader.SetGlobalFloat( parameterNameY, 0 );
        }

        void LateUpdate()
        {
            // ExecuteInEditMode makes LateUpdate run in the editor too; this return keeps the
            // offsets fixed outside play mode.
            if( !Application.isPlaying ) {
                return;
            }

            // For example, a rate of 0.1 at 60 fps adds about 0.00167 per frame, which is 0.1 per
            // second. The offset keeps growing and is never wrapped.
            uvOffset.x += ( uvAnimationRate.x * Time.deltaTime );
            uvOffset.y += ( uvAnimationRate.y * Time.deltaTime );

            // These are globals, so every material reading these names shares one offset.
            Shader.SetGlobalFloat( parameterNameX, uvOffset.x );
            Shader.SetGlobalFloat( parameterNameY, uvOffset.y );
        }
    }
}
