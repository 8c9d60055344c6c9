/*
 * Tool component that lays resources out in a row under its own transform for viewing. It shows
 * equipment prefabs from item templates, or characters and bosses from every scene in a chosen
 * group, each spaced by `deployOffset` times a running index. Other `EditorButton`-tagged methods
 * toggle the lights, copy height and radius back onto prefabs, run an action or FX on deployed
 * objects, and flip a global shader keyword. `Awake` registers the static instance and turns
 * object caching off in play mode. `OnDestroy` restores every shader global setter that
 * `DeployCharacters` applied.
 */
using System.Collections.Generic;
using UnityEngine;

using NorneFen;
using NorneFen.FX;
using NorneFen.GDK;

namespace TORRILIO
{
	public class ResourceVisualizer : MonoBehaviour
	{
		static public ResourceVisualizer instance { get; private set; }

		public GameObject directionalLight;
		public GameObject spotLight;

		/// <summary>
		/// Spacing between deployed objects. Index n sits at n times the offset, so the third
		/// object (index 2) gets (6, 0, 0) added.
		/// </summary>
		public Vector3 deployOffset = new Vector3(3f, 0f, 0f);
		
		private List<ShaderGlobalSetter> mShaderSetters = new List<ShaderGlobalSetter>();

		/// <summary>
		/// Each `EditorButton`-tagged bool sits next to the method named in its attribute.
		/// </summary>
		[EditorButton("Clear")] public bool clear;
		public void Clear()
		{
			this.transform.ClearChildren();
		}
		[EditorButton("ToggleLights")] public bool toggleLights;
		public void ToggleLights()
		{
			// Does nothing unless both lights are assigned. Otherwise it swaps which of the two is
			// active, keyed on the directional light's current state.
			if (!this.directionalLight || !this.spotLight) return;

			if (this.directionalLight.activeSelf)
			{
				this.directionalLight.SetActive(false);
				this.spotLight.SetActive(true);
			}
			else
			{
				this.directionalLight.SetActive(true);
				this.spotLight.SetActive(false);
			}
		}
		[EditorButton("DeployEquipments")] public bool deployEquipments;
		public void DeployEquipments()
		{
			int index = 0;
			this.transform.ClearChildren();
			// Static flag set before any resource loads; this method does not clear it.
			ActorResBase.ignoreSetupOn = true;
			foreach (Item item in ItemManager.instance.templateList)
			{
				ItemEquipment equipment = item as ItemEquipment;
				if (!equipment) continue;

				equipment.actor.actorResRef.LoadResource(false);
				// Equipment whose prefab did not load is skipped and uses no index.
				if (!equipment.actor.actorResRef.prefab) continue;

				GameObject deployObject = null;
				ItemSkinned skinned = equipment.actor.actorResRef.prefab.GetComponent<ItemSkinned>();
				if (skinned)
				{
					deployObject = skinned.skinnedMeshPrefab.gameObject;
					if (!deployObject) continue;
					// For skinned items, the topmost ancestor of the skinned mesh is deployed so
					// the whole hierarchy appears.
					while (deployObject.transform.parent)
						deployObject = deployObject.transform.parent.gameObject;
				}
				else
				{
					deployObject = equipment.actor.actorResRef.prefab.gameObject;
				}

				deployObject = Instantiate(deployObject);
				deployObject.transform.SetParent(this.transform);
				// The index advances only for objects actually deployed. The world position of
				// this transform is added into the local position.
				deployObject.transform.localPosition = this.transform.position + this.deployOffset * index++;

				// Forces every renderer on, including those on inactive objects, so hidden parts
				// are visible.
				foreach (Renderer renderer in deployObject.GetComponentsInChildren<Renderer>(true))
				{
					renderer.gameObject.SetActive(true);
					renderer.enabled = true;
				}
			}
		}
		public SceneGroup deploySceneGroup;
		[EditorButton("DeployCharacters")] public bool deployCharacters;
		public void DeployCharacters()
		{
			int index = 0;
			this.transform.ClearChildren();
			foreach (Scene scene in SceneManager.instance.templateList)
			{
				if (!scene || scene.sceneGroup != this.deploySceneGroup || !scene.spawnManager) continue;

				foreach (CharacterSpawnData spawnData in scene.spawnManager.spawnDataList)
				{
					// Spawns from the template, loads it, then points `actorRes.prefab` at the
					// template's prefab. `UpdateBounds` later writes back through that prefab.
					Character spawn = Instantiate(spawnData.character as Character);
					spawn.Load();

					ActorRes actorRes = spawn.actor.actorRes;
					if (!actorRes) continue;

					actorRes.prefab = spawnData.character.actor.actorResRef.prefab as ActorRes;
					spawn.rootTransform.SetParent(this.transform);
					spawn.rootTransform.localPosition = this.deployOffset * index++;
					// Scene FX are refreshed only in play mode.
					if (Application.isPlaying)
						actorRes.RefreshSceneFX(scene, false, false);
				}
				if (scene.spawnManager.sceneBossPrefab)
				{
					Character spawn = Instantiate(scene.spawnManager.sceneBossPrefab);
					spawn.Load();

					ActorRes actorRes = spawn.actor.actorRes;
					if (!actorRes) continue;

					actorRes.prefab = scene.spawnManager.sceneBossPrefab.actor.actorResRef.prefab as ActorRes;
					spawn.rootTransform.SetParent(this.transform);
					spawn.rootTransform.localPosition = this.deployOffset * index++;
				}
				// Applied setters are recorded so `OnDestroy` can restore the globals they
				// changed.
				if (Application.isPlaying)
				{
					foreach (ShaderGlobalSetter setter in scene.GetComponentsInChildren<ShaderGlobalSetter>(true))
					{
						setter.Apply();
						this.mShaderSetters.Add(setter);
					}
				}
			}
		}
		[EditorButton("UpdateBounds")] public bool updateBounds;
		public void UpdateBounds()
		{
			foreach (Transform child in this.transform)
			{
				Character character = child.GetComponent<Character>();

				ActorRes actorRes = character.actor.actorRes;
				if (!actorRes || !actorRes.prefab) continue;

				// Children whose height and radius already match the prefab are left alone.
				// Otherwise the instance values are copied onto the prefab.
				if (actorRes.prefab.height == actorRes.height && actorRes.prefab.radius == actorRes.radius) continue;

				actorRes.prefab.height = actorRes.height;
				actorRes.prefab.radius = actorRes.radius;
			}
		}
		public ActionType action;
		[EditorButton("ChangeAnimation")] public bool changeAnimation;
		public void ChangeAnimation()
		{
			foreach (Transform child in this.transform)
			{
				Character character = child.GetComponent<Character>();
				object param = null;
				// Move receives the child's own position, and Stun receives `float.MaxValue` as
				// its duration parameter. Every other action gets null.
				if (this.action == ActionType.Move)
					param = child.position;
				else if (this.action == ActionType.Stun)
					param = float.MaxValue;
				character.actor.ClearAndExecute(action, null, param);
			}
		}

		public string shaderKeyword = "USE_NORMAL";
		[EditorButton("ToggleShaderKeyword")] public bool toggleShaderKeyword;
		public void ToggleShaderKeyword()
		{
			if (Shader.IsKeywordEnabled(shaderKeyword))
				Shader.DisableKeyword(shaderKeyword);
			else
				Shader.EnableKeyword(shaderKeyword);
		}

		public FXSet testFX;
		[EditorButton("PlayFX", "", "", true)] public bool playFX;
		public void PlayFX()
		{
			if (!this.testFX) return;

			// Includes inactive children. Every `ActorResBase` with FX slots gets its own clone of
			// the test FX.
			ActorResBase[] actorResList = GetComponentsInChildren<ActorResBase>(true);
			foreach (ActorResBase actorRes in actorResList)
			{
				if (!actorRes.fxSlots) continue;
				this.testFX.PlayClone(actorRes.fxSlots);
			}
		}

		protected virtual void Awake()
		{
			// The most recent `Awake` wins the static slot.
			instance = this;
			if (Application.isPlaying)
				ObjectCacheManager.instance.useCache = false;
		}
		protected virtual void OnDestroy()
		{
			// Clears the static slot only if another instance has not replaced it.
			if (instance == this)
				instance = null;

			foreach (ShaderGlobalSetter setter in this.mShaderSetters)
			{
				if (setter)
					setter.Restore();
			}
			this.mShaderSetters.Clear();
		}
	}
}
