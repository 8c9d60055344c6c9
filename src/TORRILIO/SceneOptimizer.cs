using UnityEngine;
using System;
using System.Collections.Generic;
using NorneFen;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace TORRILIO
{
	[ExecuteInEditMode]
	public class SceneOptimizer : MonoBehaviour
	{
		
		public SceneRes sceneRes;
		public Transform _originRoot;
		[AssetGuid(typeof(Transform))]
		public string originAssetGuid;
        public Vector2 gridSize = new Vector2 (30, 30);
		public Transform gridRoot;
		public int atlasPadding = 64;
		[NonSerialized]
		public string shaderAtlasProperty = "_Mode";
		public float shaderAtlasValue = 1;
		public UnityEngine.Object resourceFolder, meshFolder;
		public List<SceneBakerGroup> groupList = new List<SceneBakerGroup>();
		public List<SceneOptGrid> gridList = new List<SceneOptGrid>();

		private bool mTriangulate = true;
        public bool IsSameMaterial (Material m1, Material m2)
        {
            if (!m1 || !m2)
                throw new System.Exception("SceneOptimizer.IsSameMaterial() exception : material m1 or m2 is null !!!");
            if (m1.shader != m2.shader)
                return false;
            return true;
        }
        protected virtual void Awake()
        {
            if (Application.isPlaying)
            {
                enabled = false;
                return;
            }
        }
        protected virtual void OnDrawGizmosSelected()
		{
            for (float x = sceneRes.sceneBounds.min.x; x < sceneRes.sceneBounds.max.x; x += gridSize.x)
            {
                for (float z = sceneRes.sceneBounds.min.z; z < sceneRes.sceneBounds.max.z; z += gridSize.y)
                {
                    Bounds bounds = new Bounds(new Vector3(x + gridSize.x / 2, sceneRes.sceneBounds.center.y, z + gridSize.y / 2), new Vector3(gridSize.x, sceneRes.sceneBounds.size.y, gridSize.y));
                    Gizmos.DrawWireCube(bounds.center, bounds.size);
                }
            }
		}
        public MB2_TextureBakeResults GetTextureBakeResults(Material modelMaterial, out string layerName)
        {
            layerName = "Default";
            MB2_TextureBakeResults textureBakeResults = sceneRes.terrainResults.Find(x => IsSameMaterial(x.resultMaterial, modelMaterial));
            if (textureBakeResults != null)
            {
                layerName = "Terrain";
                return textureBakeResults;
            }
            textureBakeResults = sceneRes.blocksResults.Find(x => IsSameMaterial(x.resultMaterial, modelMaterial));
            if (textureBakeResults != null)
            {
                layerName = "Blocks";
                return textureBakeResults;
            }
            textureBakeResults = sceneRes.otherResults.Find(x => IsSameMaterial(x.resultMaterial, modelMaterial));
            if (textureBakeResults != null)
                return textureBakeResults;
            return ScriptableObject.CreateInstance<MB2_TextureBakeResults>();
        }
        public SceneBakerGroup GetGroup(Material modelMaterial)
        {
            SceneBakerGroup group = groupList.Find(x => IsSameMaterial(modelMaterial, x.modelMaterial));
            if (group == null)
            {
                group = new SceneBakerGroup(this, modelMaterial);
                groupList.Add(group);
            }
            return group;
        }
        public void CutMeshes ()
		{
        }
        public void AlignVertices ()
        {
            foreach (SceneBakerGroup group in groupList)
            {
                foreach (MeshRenderer meshRenderer in group.meshRenderers)
                {
                    AlignVertices (meshRenderer.GetComponent<MeshFilter>());
                }
            }
        }
        private void AlignVertices(MeshFilter meshFilter)
        {
            Mesh mesh = meshFilter.sharedMesh;
            Transform transform = meshFilter.transform;
            Vector3[] vertices = mesh.vertices;
            Vector4[] tangents = mesh.tangents;
            Vector3[] normals = mesh.normals;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = transform.TransformPoint(vertices[i]);
                if (tangents != null && tangents.Length == vertices.Length)
                {
                    tangents[i] = transform.TransformVector(tangents[i]);
                    tangents[i].w = -1;
                }
                normals[i] = meshFilter.transform.TransformVector(normals[i]);
            }
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            transform.localScale = Vector3.one;
            mesh.vertices = vertices;
            mesh.tangents = tangents;
            mesh.normals = normals;
			mesh.UploadMeshData(false);
		}
        public void SetupMeshBaker ()
        {
            foreach (SceneOptGrid group in gridList)
                group.SetupMeshBaker();
            foreach (SceneBakerGroup group in groupList)
                group.SetupMeshBaker();
        }
        public void ClearMeshBakers()
		{
            foreach (SceneBakerGroup group in groupList)
            {
                if (group.meshBakers)
                    DestroyImmediate(group.meshBakers.gameObject);
                group.meshBakers = null;
            }
        }

        private MeshRenderer AddCutMesh (SceneOptGrid grid, Transform origin, Mesh mesh, Material material)
        {
            SceneOptGridGroup gridGroup = grid.GetGroup(material);
            GameObject go = new GameObject(origin.name);
            MeshFilter mf = go.AddComponent<MeshFilter>();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            MeshCollider mc = go.AddComponent<MeshCollider>();
            go.layer = origin.gameObject.layer;
            mf.transform.SetParent(gridGroup.transform);
            mf.transform.position = origin.position;
            mf.transform.rotation = origin.rotation;
            mf.transform.localScale = origin.lossyScale;
            mf.sharedMesh = mesh;
            mc.sharedMesh = mesh;
            mr.sharedMaterial = material;
            if (!GetGroup(material).meshRenderers.Contains(mr))
            {
                GetGroup(material).meshRenderers.Add(mr);
            }
            return mr;
        }
        private void Cut (Transform origin)
        {
            if (!NorneFen.UnityUtil.IsActiveInHierarchy(origin))
                return;
            List<Mesh> subMeshList = MeshUtil.SplitSubMeshes(origin.gameObject);
            MeshRenderer originRenderer = origin.GetComponent<MeshRenderer>();
            for (int i = 0; i < subMeshList.Count; i++)
            {
                Material material = originRenderer.sharedMaterials[i];
                Mesh itemMesh = subMeshList[i];
                Mesh cutMesh = itemMesh;
                List<Mesh> itemMeshes = new List<Mesh>() { cutMesh };
                for (float x = sceneRes.sceneBounds.min.x + gridSize.x; x < sceneRes.sceneBounds.max.x; x += gridSize.x)
                {
                    PrimitivesPro.MeshCutting.MeshCutter meshCutter = new PrimitivesPro.MeshCutting.MeshCutter();
                    PrimitivesPro.Utils.Plane plane = new PrimitivesPro.Utils.Plane(Vector3.left, new Vector3(x, sceneRes.sceneBounds.center.y, sceneRes.sceneBounds.center.z));
                    Mesh deconstructedMeshA, deconstructedMeshB;
                    meshCutter.Cut(cutMesh, origin, plane, true, Vector4.zero, out deconstructedMeshA, out deconstructedMeshB);
                    if (deconstructedMeshA && deconstructedMeshB)
                    {
                        itemMeshes.Remove(cutMesh);
                        itemMeshes.Add(deconstructedMeshA);
                        itemMeshes.Add(deconstructedMeshB);
                        cutMesh = deconstructedMeshB;
                    }
                }
                foreach (Mesh itemLeftRightMesh in new List<Mesh>(itemMeshes))
                {
                    cutMesh = itemLeftRightMesh;
                    for (float z = sceneRes.sceneBounds.min.z + gridSize.y; z < sceneRes.sceneBounds.max.z; z += gridSize.y)
                    {
                        PrimitivesPro.MeshCutting.MeshCutter meshCutter = new PrimitivesPro.MeshCutting.MeshCutter();
                        PrimitivesPro.Utils.Plane plane = new PrimitivesPro.Utils.Plane(Vector3.back, new Vector3(sceneRes.sceneBounds.center.x, sceneRes.sceneBounds.center.y, z));
                        Mesh deconstructedMeshA, deconstructedMeshB;
                        meshCutter.Cut(cutMesh, origin, plane, true, Vector4.zero, out deconstructedMeshA, out deconstructedMeshB);
                        if (deconstructedMeshA && deconstructedMeshB)
                        {
                            itemMeshes.Remove(cutMesh);
                            itemMeshes.Add(deconstructedMeshA);
                            itemMeshes.Add(deconstructedMeshB);
                            cutMesh = deconstructedMeshB;
                        }
                    }
                }
                foreach (Mesh resultCutMesh in itemMeshes)
                {
                    for (int j = 0; j < gridList.Count; j++)
                    {
                        SceneOptGrid gridGroup = gridList[j];
                        if (gridGroup.bounds.Contains(origin.TransformPoint(resultCutMesh.bounds.center)))
                        {
                            AddCutMesh(gridGroup, origin, resultCutMesh, material);
                            break;
                        }
                    }
                }
            }
            foreach (Transform child in origin)
                Cut(child);
        }
        private List<Mesh> CreateBoundsMesh(Transform transform, Mesh originMesh, Bounds bounds)
        {
            List<Mesh> subMeshList = new List<Mesh>();
            for (int i = 0; i < originMesh.subMeshCount; i++)
                subMeshList.Add(CreateBoundsMesh(transform, originMesh, bounds, originMesh.GetTriangles(i)));
            return subMeshList;
        }
        private void CheckBoundsIntersectsTriangle (Bounds bounds, Vector3[] vertices)
        {
            float distance;
            bool a = bounds.IntersectRay(new Ray(vertices[0], (vertices[1] - vertices[0]).normalized), out distance) && distance >= 0 && distance <= Vector3.Distance(vertices[1], vertices[0]);
            bool b = bounds.IntersectRay(new Ray(vertices[1], (vertices[2] - vertices[1]).normalized), out distance) && distance >= 0 && distance <= Vector3.Distance(vertices[2], vertices[1]);
            bool c = bounds.IntersectRay(new Ray(vertices[2], (vertices[0] - vertices[2]).normalized), out distance) && distance >= 0 && distance <= Vector3.Distance(vertices[0], vertices[2]);
            if (!a && !b && !c)
                return;
        }
        private Mesh CreateBoundsMesh(Bounds bounds, out Matrix4x4 matrix)
        {
            MeshFilter meshFilter = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>();
            meshFilter.transform.localPosition = bounds.center;
            meshFilter.transform.localRotation = Quaternion.identity;
            meshFilter.transform.localScale = bounds.size;
            Mesh mesh = meshFilter.sharedMesh;
            matrix = meshFilter.transform.localToWorldMatrix;
            DestroyImmediate(meshFilter.gameObject);
            return mesh;
        }
        private Mesh CreateBoundsMesh(Transform transform, Mesh originMesh, Bounds bounds, int[] originTriangles)
        {
            MeshUtil.MeshConverter meshConverter = new MeshUtil.MeshConverter(originMesh, originTriangles);
            for (int i = 0; i < originTriangles.Length; i += 3)
            {
                int[] originTrianglesIndex = new int[] { originTriangles[i], originTriangles[i + 1], originTriangles[i + 2] };
                Vector3[] worldVertices = new Vector3[] { meshConverter.originVertices[originTrianglesIndex[0]], meshConverter.originVertices[originTrianglesIndex[1]], meshConverter.originVertices[originTrianglesIndex[2]] };
                bool[] contains = new bool[] { bounds.Contains(transform.TransformPoint(worldVertices[0])), bounds.Contains(transform.TransformPoint(worldVertices[1])), bounds.Contains(transform.TransformPoint(worldVertices[2])) };
                if (!contains[0] && !contains[1] && !contains[2])
                {
                    continue;
                }
                else
                if (contains[0] && contains[1] && contains[2])
                {
                    meshConverter.AddVertex (i);
                    meshConverter.AddVertex (i + 1);
                    meshConverter.AddVertex (i + 2);
                }
                else
                if (!contains[0])
                {
                    if (!contains[1])
                    {
                        AddVertex (transform, meshConverter, bounds, i, i + 2);
                        AddVertex (transform, meshConverter, bounds, i + 1, i + 2);
                        meshConverter.AddVertex (i + 2);
                    }
                    else
                    if (!contains[2])
                    {
                        AddVertex (transform, meshConverter, bounds, i, i + 1);
                        meshConverter.AddVertex (i + 1);
                        AddVertex (transform, meshConverter, bounds, i + 2, i + 1);
                    }
                    else
                    {
                        AddVertex(transform, meshConverter, bounds, i, i + 1);
                        meshConverter.AddVertex (i + 1);
                        meshConverter.AddVertex (i + 2);
                        AddVertex (transform, meshConverter, bounds, i, i + 1);
                        meshConverter.AddVertex (i + 2);
                        AddVertex (transform, meshConverter, bounds, i, i + 2);
                    }
                }
                else
                if (contains[1])
                {
                    meshConverter.AddVertex (i);
                    meshConverter.AddVertex (i + 1);
                    AddVertex (transform, meshConverter, bounds, i + 2, i + 1);
                    meshConverter.AddVertex (i);
                    AddVertex (transform, meshConverter, bounds, i + 2, i + 1);
                    AddVertex (transform, meshConverter, bounds, i + 2, i);
                }
                else
                if (contains[2])
                {
                    meshConverter.AddVertex (i);
                    AddVertex (transform, meshConverter, bounds, i + 1, i);
                    AddVertex (transform, meshConverter, bounds, i + 1, i + 2);
                    meshConverter.AddVertex (i);
                    AddVertex (transform, meshConverter, bounds, i + 1, i + 2);
                    meshConverter.AddVertex (i + 2);
                }
                else
                {
                    meshConverter.AddVertex (i);
                    AddVertex (transform, meshConverter, bounds, i + 1, i);
                    AddVertex (transform, meshConverter, bounds, i + 2, i);
                }
            }
            if (meshConverter.vertices.Count == 0)
                return null;
            return meshConverter.ToMesh ();
        }
        private void AddVertex (Transform transform, MeshUtil.MeshConverter meshConverter, Bounds bounds, int index1, int index2)
        {
            Vector3 worldVertex1 = transform.TransformPoint(meshConverter.originVertices[meshConverter.originTriangles[index1]]);
            Vector3 worldVertex2 = transform.TransformPoint(meshConverter.originVertices[meshConverter.originTriangles[index2]]);
            float distance; Vector3 direction = worldVertex2 - worldVertex1;
            if (bounds.IntersectRay (new Ray (worldVertex1, direction.normalized), out distance))
            {
                meshConverter.AddVertex (index1, index2, (distance / direction.magnitude));
                return;
            }
            else
                meshConverter.AddVertex(index1);
        }
    }
}
