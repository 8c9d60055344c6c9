/*
 * Builds one quad under this object for each distinct material found in a piece of map, and runs
 * in edit mode as well as play mode. The Transform overload gathers the MeshRenderers in a
 * hierarchy, including inactive ones; the MeshRenderer overload walks its shared materials. The
 * Material overload creates the quad and records it in materialMeshList, which is the shared cache
 * that stops a material from getting a second quad.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;

namespace TORRILIO
{
    [ExecuteInEditMode]
    public class SceneTextureBaker : MonoBehaviour
    {
        [EditorButton("MakeMaterialMeshes")]
        public bool makeMaterialMeshes;

        [AssetGuid(typeof(Transform))]      // 조각조각난 맵들
        public List<string> originAssetGuids = new List<string>();

        public Dictionary<Material, MeshRenderer> materialMeshList = new Dictionary<Material, MeshRenderer>();

        public void MakeMaterialMeshes ()
        {
        }

        void MakeMaterialMesh ( Transform transform )
        {
            // Passing true includes renderers on inactive objects, so disabled parts of a map
            // still add their materials.
            MeshRenderer[] meshRenderers = transform.GetComponentsInChildren<MeshRenderer>(true);
            foreach ( MeshRenderer meshRenderer in meshRenderers )
            {
                MakeMaterialMesh(meshRenderer);
            }
        }

        void MakeMaterialMesh ( MeshRenderer meshRenderer )
        {
            Material[] materials = meshRenderer.sharedMaterials;
            foreach ( Material mat in materials )
            {
                MakeMaterialMesh(mat);
            }
        }

        // material별로 메쉬 만들어 놓기
        void MakeMaterialMesh ( Material material )
        {
            // Two renderers that share a material get only one quad, because the first call has
            // already filled the cache.
            if (materialMeshList.ContainsKey(material))
                return;

            MeshRenderer mr = GameObject.CreatePrimitive(PrimitiveType.Quad).GetOrAddComponent<MeshRenderer>();        // Plane : Rederer만 추가하면 이미지가 나오지 않는다...
            mr.sharedMaterial = material;
            mr.name = "Plane (" + material.name + ")";
            // Here transform is the baker's own transform, since this overload has no parameter of
            // that name, so every quad is parented under the baker.
            mr.transform.SetParent(transform);
            // SetParent keeps the world pose by default, so the local pose is reset to put the
            // quad exactly on the baker's origin at unit scale.
            mr.transform.localPosition = Vector3.zero;
            mr.transform.localRotation = Quaternion.identity;
            mr.transform.localScale = Vector3.one;

            materialMeshList.Add(material, mr);
        }
    }
}
