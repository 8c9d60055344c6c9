/*
 * Replaces the Terrain on this object with a mesh built from its terrainData. It ensures a
 * MeshFilter and MeshRenderer exist and assigns the mesh to the filter. A TerrainCollider is
 * swapped for a MeshCollider using the same mesh; otherwise any existing MeshCollider is removed.
 * The Terrain component is destroyed last.
 */
using UnityEngine;

namespace NorneFen
{
    public class TerrainToMesh : MonoBehaviour
    {
        [EditorButton( "ConvertToMesh", "", "", false, 0f, true, true )]
        public bool                convertToMesh;

        public void ConvertToMesh(){
            Terrain lTerrain = GetComponent<Terrain>();
            // Logs an error and stops when there is no Terrain or no terrain data, so nothing is
            // changed.
            if( !lTerrain || !lTerrain.terrainData ) {
                LogMon.LogError( "TerrainToMesh() error : can't find Terrain !!!", null );
                return;
            }

            Mesh lMesh = TerrainUtil.ToMesh( lTerrain.terrainData );

            MeshFilter lMeshFilter = GetComponent<MeshFilter>();
            if( !lMeshFilter ) {
                lMeshFilter = gameObject.AddComponent<MeshFilter>();
            }
            
            lMeshFilter.sharedMesh = lMesh;

            MeshRenderer lMeshRenderer = GetComponent<MeshRenderer>();
            if( !lMeshRenderer ) {
                // A newly added MeshRenderer gets no material here.
                lMeshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            MeshCollider lMeshCollider = GetComponent<MeshCollider>();
            TerrainCollider lTerrainCollider = GetComponent<TerrainCollider>();
            // A mesh collider is kept only when the terrain had a collider, so the collision setup
            // carries over.
            if( lTerrainCollider ) {
                // Destroy is deferred and meant for play mode; in the editor DestroyImmediate must
                // be used instead.
                if( Application.isPlaying ) Destroy( lTerrainCollider );
                else DestroyImmediate( lTerrainCollider );

                if( !lMeshCollider ) {
                    lMeshCollider = gameObject.AddComponent<MeshCollider>();
                }
                lMeshCollider.sharedMesh = lMesh;
            }
            else if( lMeshCollider ){
                if( Application.isPlaying ) Destroy( lMeshCollider );
                else DestroyImmediate( lMeshCollider );
            }

            // The Terrain is removed only after its terrainData has been turned into the mesh.
            if( Application.isPlaying ) Destroy( lTerrain );
            else DestroyImmediate( lTerrain );
        }
    }
}
