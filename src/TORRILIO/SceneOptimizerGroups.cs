/*
 * Per-shader baking groups for SceneOptimizer, which IsSameMaterial matches by shader alone.
 * SceneBakerGroup owns a texture-atlas baker, a "MeshBakers" child object and the renderers
 * collected for that shader. SceneOptGrid is a bounded cell under gridRoot that keeps one
 * SceneOptGridGroup per shader. Each grid group puts its own mesh baker component on the matching
 * SceneBakerGroup's MeshBakers object, and creates that group if it is missing. SetupMeshBaker
 * fills the bakers' input lists; FinalizeBaker then applies the layer, colliders and shadow
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using DigitalOpus.MB.Core;
using System;

namespace TORRILIO
{
	[Serializable]
	public class SceneBakerGroup
	{
		public SceneOptimizer parent;

		public Material modelMaterial;
		public MB3_TextureBaker textureBaker;
		public Transform transform;
		public Transform meshBakers;
		public string layerName;
		public bool castShadow;
		public bool receiveShadow = true;
		/// <summary>
		/// Filled by SceneOptimizer.AddCutMesh, which skips renderers already listed.
		/// </summary>
		public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();

		public SceneBakerGroup(SceneOptimizer parent, Material modelMaterial)
		{
			this.parent = parent;
			this.modelMaterial = modelMaterial;

			// Named by shader, which is unique per group because GetGroup matches on shader.
			transform = new GameObject("Group_" + modelMaterial.shader.name).transform;
			transform.SetParent(parent.transform);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;

			textureBaker = transform.gameObject.AddComponent<MB3_TextureBaker>();
			textureBaker.maxTilingBakeSize = 2048;
			textureBaker.packingAlgorithm = MB2_PackingAlgorithmEnum.UnitysPackTextures;
			// Padding is copied once at construction, so later changes to parent.atlasPadding
			// don't reach existing groups.
			textureBaker.atlasPadding = parent.atlasPadding;

			meshBakers = new GameObject("MeshBakers").transform;
			meshBakers.SetParent(transform);
			meshBakers.localPosition = Vector3.zero;
			meshBakers.localRotation = Quaternion.identity;
			meshBakers.localScale = Vector3.one;
		}

		public void SetupMeshBaker()
		{
			if (!textureBaker)
				return;

			// The baker's list is rebuilt from meshRenderers, skipping repeated GameObjects.
			textureBaker.GetObjectsToCombine().Clear();
			foreach (MeshRenderer renderer in meshRenderers)
			{
				if (!textureBaker.GetObjectsToCombine().Contains(renderer.gameObject))
					textureBaker.GetObjectsToCombine().Add(renderer.gameObject);
			}

			// Also sets layerName through the out parameter: "Terrain", "Blocks" or "Default";
			// with no match, a new empty results asset is returned.
			textureBaker.textureBakeResults = parent.GetTextureBakeResults(modelMaterial, out layerName);
			if (!textureBaker.textureBakeResults.resultMaterial)
				textureBaker.textureBakeResults.resultMaterial = new Material(modelMaterial);

			textureBaker.resultMaterial = textureBaker.textureBakeResults.resultMaterial;

			// Skipped when the property name is null or empty.
			if (!string.IsNullOrEmpty(parent.shaderAtlasProperty))
				textureBaker.resultMaterial.SetFloat(parent.shaderAtlasProperty, parent.shaderAtlasValue);
		}

		public void FinalizeBaker()
		{
			// Uses the layerName written by SetupMeshBaker, so that call must come first;
			// NameToLayer returns -1 for an unknown name.
			NorneFen.Util.Generic.SetLayer(transform, LayerMask.NameToLayer(layerName));

			// Covers active renderers under the group, adding a MeshCollider where one is missing.
			foreach (MeshRenderer renderer in transform.GetComponentsInChildren<MeshRenderer>())
			{
				if (!renderer.GetComponent<MeshCollider>())
					renderer.gameObject.AddComponent<MeshCollider>();
				renderer.shadowCastingMode = castShadow ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
				renderer.receiveShadows = receiveShadow;
			}
		}

		public void SaveMesh()
		{
			foreach (MeshRenderer renderer in transform.GetComponentsInChildren<MeshRenderer>())
			{
			}
		}
	}

	#region Grid

	[Serializable]
	public class SceneOptGridGroup
	{
		public SceneOptimizer parent;
		public Material modelMaterial;
		public Transform transform;
		public MB3_MultiMeshBaker meshBaker;

		public SceneOptGridGroup(SceneOptGrid parent, Material modelMaterial)
		{
			// Keeps the optimizer itself, taken from the grid's parent.
			this.parent = parent.parent;
			this.modelMaterial = modelMaterial;

			transform = new GameObject("Group_" + modelMaterial.shader.name).transform;
			// Parented under the grid cell, so cut meshes are sorted by cell and then by shader.
			transform.SetParent(parent.transform);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;

			// Several grid groups sharing a shader each add a separate multi-mesh baker to the
			// same MeshBakers object.
			meshBaker = parent.parent.GetGroup(modelMaterial).meshBakers.gameObject.AddComponent<MB3_MultiMeshBaker>();
			meshBaker.useObjsToMeshFromTexBaker = false;
			// Generates a new UV2 layout and includes vertex colors but not tangents.
			meshBaker.meshCombiner.lightmapOption = MB2_LightmapOptions.generate_new_UV2_layout;
			meshBaker.meshCombiner.doTan = false;
			meshBaker.meshCombiner.doCol = true;
		}

		public void SetupMeshBaker()
		{
			if (!meshBaker)
				return;

			// Collects the renderers AddCutMesh parented here.
			MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>();
			meshBaker.GetObjectsToCombine().Clear();
			foreach (MeshRenderer renderer in renderers)
				meshBaker.GetObjectsToCombine().Add(renderer.gameObject);
		}
	}


	[Serializable]
	public class SceneOptGrid
	{
		public SceneOptimizer parent;

		public Bounds bounds;
		public Transform transform;
		public List<SceneOptGridGroup> groupList = new List<SceneOptGridGroup>();

		/// <summary>
		/// index is used only in the object name.
		/// </summary>
		public SceneOptGrid(SceneOptimizer parent, Bounds bounds, int index)
		{
			this.parent = parent;
			this.bounds = bounds;
			transform = new GameObject("Grid_" + index.ToString()).transform;
			transform.SetParent(parent.gridRoot);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		public SceneOptGridGroup GetGroup(Material modelMaterial)
		{
			// Matches by shader, so two materials with the same shader share one group.
			SceneOptGridGroup group = groupList.Find(x => parent.IsSameMaterial(modelMaterial, x.modelMaterial));
			if (group == null)
			{
				group = new SceneOptGridGroup(this, modelMaterial);
				groupList.Add(group);
			}
			return group;
		}

		public void SetupMeshBaker()
		{
			foreach (SceneOptGridGroup group in this.groupList)
				group.SetupMeshBaker();
		}
	}
	#endregion

}
