/*
 * Replaces prefix-matched objects in a source hierarchy with randomly chosen prefabs. ReplaceRule
 * pairs a name prefix with candidate prefabs, and FindRule returns the first rule in list order
 * whose prefix starts the name. _ImportToScene walks the source depth-first and keeps two parallel
 * stacks: the source path and its copies, created lazily. When a node matches, CopyHierarchy
 * builds any missing empty copies along the path, and the prefab is placed under the deepest one.
 * ChangePrefab re-applies rules to the direct children of importRoot.
 */
using UnityEngine;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using System;

namespace TORRILIO
{
	[ExecuteInEditMode]
	public class SceneImporter : MonoBehaviour
	{
		[Serializable]
		public class ReplaceRule
		{
			public string prefix;
			public List<GameObject> prefabs = new List<GameObject>();

			public void Apply(Transform transform, bool useLocalRotation)
			{
				// Random.Range with ints excludes the maximum, so the index runs from 0 to Count -
				// 1; an empty prefabs list makes this index throw.
				GameObject toInstantiate = prefabs[UnityEngine.Random.Range(0, prefabs.Count)];

				GameObject go = NorneFen.Util.Generic.Instantiate(toInstantiate, transform, true);
				// Without local rotation, the world rotation is reset to the rotation stored on
				// the prefab asset.
				if (!useLocalRotation)
					go.transform.rotation = toInstantiate.transform.rotation;
			}
		}

		[AssetGuid(typeof(Transform))]
		public string originAssetGuid;
		public Transform importRoot;
		public bool useLocalRotation;

		public List<ReplaceRule> replaceRules = new List<ReplaceRule>();

		[EditorButton("ImportToScene")]
		public bool importToScene;

		[EditorButton("ChangePrefab")]
		public bool changePrefab;

		public void ImportToScene()
		{
			if (!importRoot)
				importRoot = transform;
		}


		protected ReplaceRule FindRule(string name)
		{
			// The first rule in list order wins, so with prefixes "Tree" then "Tree_Big", a node
			// named "Tree_Big01" gets the "Tree" rule; an empty prefix matches every name; no
			// match returns null.
			return replaceRules.Find(x => name.StartsWith(x.prefix));
		}

		private void _ImportToScene(Transform origin, List<Transform> originHierarchy, List<Transform> importedHierarchy)
		{
			originHierarchy.Add(origin);
			// A null slot means this level has no copy yet; CopyHierarchy fills it on demand.
			importedHierarchy.Add(null);

			ReplaceRule rule = FindRule(origin.name);
			if (rule != null)
				rule.Apply(CopyHierarchy(originHierarchy, importedHierarchy), useLocalRotation);

			// Children are walked even when this node matched, so nested matches also get prefabs.
			foreach (Transform child in origin)
				_ImportToScene(child, originHierarchy, importedHierarchy);

			// Popping both lists keeps them the same length as the current depth.
			originHierarchy.RemoveAt(originHierarchy.Count - 1);
			importedHierarchy.RemoveAt(importedHierarchy.Count - 1);
		}

		private Transform CopyHierarchy(List<Transform> originHierarchy, List<Transform> importedHierarchy)
		{
			// Slot 0 is never created here; the level-1 copy is parented to whatever slot 0 holds,
			// and null puts it at the scene root.
			for (int i = 1; i < originHierarchy.Count; ++i)
			{
				// Levels already copied are reused, so sibling matches under A/B share one copy of
				// B.
				if (importedHierarchy[i])
					continue;

				importedHierarchy[i] = new GameObject(originHierarchy[i].name).transform;
				importedHierarchy[i].SetParent(importedHierarchy[i - 1]);
				importedHierarchy[i].localPosition = originHierarchy[i].localPosition;
				importedHierarchy[i].localRotation = originHierarchy[i].localRotation;
				importedHierarchy[i].localScale = originHierarchy[i].localScale;
			}
			return importedHierarchy[importedHierarchy.Count - 1];
		}

		private void ChangePrefab()
		{
			foreach (Transform child in importRoot)
			{
				ReplaceRule rule = FindRule(child.name);
				if (rule == null)
				{
					LogMon.LogWarning("SceneImporter.ChangePrefab() warning : can't find rule (" + child.name + ") !!!");
					continue;
				}

				// Existing children are cleared first so repeated runs don't stack prefabs.
				UnityUtil.ClearChildren(child);
				rule.Apply(child, useLocalRotation);
			}
		}

	}
}
