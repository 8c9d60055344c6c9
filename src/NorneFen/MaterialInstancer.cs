/*
 * Lets an editor replace a renderer's shared materials with per-object copies and put them back.
 * Setup records the renderer's current shared materials in slot order, MakeInstance copies each
 * flagged entry and assigns the array, and Restore reassigns the recorded originals. Setup and
 * MakeInstance both call Restore first, so earlier copies are dropped before rebuilding.
 */
namespace NorneFen {
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	[ExecuteInEditMode]
	[RequireComponent(typeof(Renderer))]
	public class MaterialInstancer : MonoBehaviour {
		public Renderer renderer;

		[EditorButton("Setup", "", "", false, 0f, true, true)]
		public bool setup;

		[EditorButton("MakeInstance", "", "", false, 0f, true, true)]
		public bool makeInstance;

		[EditorButton("Restore", "", "", false, 0f, true, true)]
		public bool restore;

		[Serializable]
		public class MaterialInfo {
			public int index;
			public Material origin;
			public Material instanced;
			public bool makeInstance = true;
		}

		public List<MaterialInfo> materials = new List<MaterialInfo>();

		public void Setup() {
			Restore();
			materials.Clear();

			foreach (var material in renderer.sharedMaterials) {
				var info = new MaterialInfo { origin = material };
				materials.Add(info);
			}
		}

		public void MakeInstance() {
			Restore();

			var mats = new List<Material>();

			for (int index = 0; index < materials.Count; ++index) {
				var mi = materials[index];

				// Unflagged entries keep their original material in the same slot, so slot order
				// still matches the list.
				if (mi.makeInstance == false) {
					mi.instanced = null;
					mats.Add(mi.origin);
					continue;
				}

				mi.instanced = new Material(mi.origin);
				mi.instanced.name += " (Instanced)";

				mats.Add(mi.instanced);
			}

			renderer.materials = mats.ToArray();
		}

		public void Restore() {
			// With no recorded entries, the renderer's materials are left as they are.
			if (materials.Count == 0) {
				return;
			}

			var mats = new List<Material>();

			for (int index = 0; index < materials.Count; ++index) {
				var mi = materials[index];
				mi.instanced = null;
				mats.Add(mi.origin);
			}

			renderer.materials = mats.ToArray();
		}

		/// <summary>
		/// Replaces any inspector-assigned renderer with the Renderer on this object.
		/// </summary>
		private void Awake() {
			renderer = GetComponent<Renderer>();
		}
	}
}
