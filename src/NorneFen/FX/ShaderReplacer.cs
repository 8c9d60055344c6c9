/*
 * Swaps a renderer's materials for per-instance copies, optionally assigns a replacement shader,
 * and runs a timed effect through virtual hooks that subclasses override to set material
 * properties from a 0..1 rate. Play records the shared materials, installs the instanced ones and
 * enters Playing. Each frame, Update advances the elapsed time for the current status. Playing
 * moves to Replaced at rate 1, Replaced calls Stop when its hold ends, and Stopping calls Restore
 * at rate 1, which reassigns the original materials and returns to None. A parent instance can
 * push its settings to child renderers, either through replacers already present or through ones
 * attached by SetupShaderReplacer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.FX
{
	public class ShaderReplacer : MonoBehaviour
	{
		/// <summary>
		/// Cycle is None, Playing, Replaced, Stopping, then None again; Update does nothing in
		/// None.
		/// </summary>
		public enum Status
		{
			None,
			Playing,
			Replaced,
			Stopping
		}

		/// <summary>
		/// When null, Play keeps each instanced material's current shader but still calls the
		/// hooks.
		/// </summary>
		public Shader replaceShader;

		/// <summary>
		/// Picks Time.unscaledDeltaTime over Time.deltaTime in all three timed phases, so the
		/// effect keeps advancing while timeScale is 0.
		/// </summary>
		public bool useUnscaledTimer;

		/// <summary>
		/// Disabling then calls Restore directly, skipping the stop ramp.
		/// </summary>
		public bool restoreOnDisabled;

		/// <summary>
		/// Selects PlayAllChildren_Attach, which adds replacers to matching renderers, over
		/// PlayAllChildren_Exist, which only uses replacers already present.
		/// </summary>
		public bool attachToAllChildren;

		[EditorButton("SetupAllChildren", "", "", false, 0f, true, true)]
		public bool setupAllChildren;

		[EditorButton("PlayTest", "", "", false, 0f, true, true)]
		public bool playTest;

		[EditorButton("StopTest", "", "", false, 0f, true, true)]
		public bool stopTest;

		/// <summary>
		/// Static and shared by every replacer; written only by SetupShaderReplacer while the
		/// application is playing, and cleared per entry by ReleaseShaderReplacer in OnDestroy.
		/// </summary>
		private static Dictionary<Renderer, ShaderReplacer> mRendererDict = new Dictionary<Renderer, ShaderReplacer>();

		private static Dictionary<ShaderReplacer, Renderer> mReplacerDict = new Dictionary<ShaderReplacer, Renderer>();

		private ShaderReplacer.Status mStatus = ShaderReplacer.Status.None;

		/// <summary>
		/// Seconds for the play ramp; zero or less makes Play reach rate 1 and Replaced in the same
		/// call.
		/// </summary>
		public float playDuration = 1f;

		/// <summary>
		/// Seconds held in Replaced before Stop is called; zero or less holds until Stop is called
		/// from outside.
		/// </summary>
		public float duration = 3f;

		/// <summary>
		/// Zero or less makes Stop run the final step and restore in the same call.
		/// </summary>
		public float stopDuration = 1f;

		/// <summary>
		/// Elapsed time divided by the current phase's duration, clamped to 0..1; with playDuration
		/// 2 and 0.5 s elapsed it is 0.25.
		/// </summary>
		private float mRate;

		/// <summary>
		/// Snapshot of renderer.sharedMaterials taken by Play and reassigned by Restore.
		/// </summary>
		protected Material[] mOriginMaterials;

		/// <summary>
		/// Created on the first Play only and reused by later Plays, even on another renderer;
		/// destroyed in OnDestroy.
		/// </summary>
		protected Material[] mInstancedMaterials;

		public Renderer renderer;

		protected float mElapsedTime;

		/// <summary>
		/// Scratch buffers filled by GetComponentsInChildren; the methods that use them clear them
		/// afterwards.
		/// </summary>
		protected List<Renderer> mRendererList = new List<Renderer>();

		protected List<ShaderReplacer> mChildren = new List<ShaderReplacer>();

		public ShaderReplacer.Status status
		{
			get
			{
				return this.mStatus;
			}
		}

		public float rate
		{
			get
			{
				return this.mRate;
			}
		}

		/// <summary>
		/// Gets or adds a replacer of this runtime type for every child renderer other than this
		/// one's and copies these settings to it; it starts no playback.
		/// </summary>
		public virtual void SetupAllChildren()
		{
			this.mRendererList.Clear();
			base.GetComponentsInChildren<Renderer>(true, this.mRendererList);
			Type type = base.GetType();
			for (int i = 0; i < this.mRendererList.Count; i++)
			{
				Renderer renderer = this.mRendererList[i];
				// Skips this instance's own renderer so it is not set up as its own child.
				if (!(renderer == this.renderer))
				{
					ShaderReplacer shaderReplacer = ShaderReplacer.SetupShaderReplacer(renderer, type);
					shaderReplacer.CopyFrom(this);
				}
			}
			this.mRendererList.Clear();
		}

		/// <summary>
		/// With a renderer assigned it plays only this instance; otherwise it plays children, and
		/// typeof(Renderer) matches every renderer subclass.
		/// </summary>
		public void PlayTest()
		{
			if (this.renderer)
			{
				this.Play(this.renderer);
			}
			else
			{
				this.PlayAllChildren(true, new Type[]
				{
					typeof(Renderer)
				});
			}
		}

		public void StopTest()
		{
			if (this.renderer)
			{
				this.Stop(false);
			}
			else
			{
				this.StopAllChildren(true);
			}
		}

		protected virtual void OnReplaceShader(Material material)
		{
		}

		protected virtual void OnRestoreShader(Material material)
		{
		}

		protected virtual void OnPlayingShader(Material material, float alpha)
		{
		}

		protected virtual void OnStoppingShader(Material material, float alpha)
		{
		}

		/// <summary>
		/// Unregisters from the static dictionaries, then destroys the instanced materials this
		/// component made.
		/// </summary>
		protected virtual void OnDestroy()
		{
			this.ReleaseShaderReplacer();
			if (this.mInstancedMaterials != null)
			{
				UnityUtil.DestroyMaterials(this.mInstancedMaterials);
			}
		}

		/// <summary>
		/// Stop(true) reaches Restore in the same call, so a pooled object goes back with its
		/// original materials.
		/// </summary>
		protected virtual void OnReturnToCache()
		{
			this.Stop(true);
		}

		protected virtual void OnDisable()
		{
			if (this.restoreOnDisabled)
			{
				this.Restore();
			}
		}

		protected virtual void Update()
		{
			if (!this.renderer)
			{
				return;
			}
			if (this.status == ShaderReplacer.Status.None)
			{
				return;
			}
			if (this.status == ShaderReplacer.Status.Playing)
			{
				this.mElapsedTime += ((!this.useUnscaledTimer) ? Time.deltaTime : Time.unscaledDeltaTime);
				this.mRate = Mathf.Clamp01(this.mElapsedTime / this.playDuration);
				this.Playing();
			}
			else if (this.status == ShaderReplacer.Status.Replaced)
			{
				// A non-positive hold means staying Replaced until Stop is called, and skips the
				// division by zero.
				if (this.duration <= 0f)
				{
					return;
				}
				this.mElapsedTime += ((!this.useUnscaledTimer) ? Time.deltaTime : Time.unscaledDeltaTime);
				this.mRate = Mathf.Clamp01(this.mElapsedTime / this.duration);
				// Clamp01 returns exactly 1 once elapsed reaches duration, so equality marks the
				// end of the hold.
				if (this.mRate == 1f)
				{
					this.Stop(false);
				}
			}
			else if (this.status == ShaderReplacer.Status.Stopping)
			{
				this.mElapsedTime += ((!this.useUnscaledTimer) ? Time.deltaTime : Time.unscaledDeltaTime);
				this.mRate = Mathf.Clamp01(this.mElapsedTime / this.stopDuration);
				this.Stopping();
			}
		}

		/// <summary>
		/// Copies only shader and timing settings; the target's renderer, status and flags such as
		/// restoreOnDisabled stay unchanged.
		/// </summary>
		public virtual void CopyFrom(ShaderReplacer source)
		{
			this.replaceShader = source.replaceShader;
			this.playDuration = source.playDuration;
			this.duration = source.duration;
			this.stopDuration = source.stopDuration;
			this.useUnscaledTimer = source.useUnscaledTimer;
		}

		public virtual void Play(Renderer renderer = null)
		{
			// Falls back to the Renderer on this GameObject; with none, Play returns without
			// changing anything.
			if (renderer == null)
			{
				renderer = base.GetComponent<Renderer>();
				if (!renderer)
				{
					return;
				}
			}
			// Restarting mid-effect first reassigns the previous originals, so the snapshot taken
			// below does not capture the instanced copies when the renderer is the same.
			if (this.status != ShaderReplacer.Status.None)
			{
				this.Restore();
			}
			this.renderer = renderer;
			this.mOriginMaterials = renderer.sharedMaterials;
			// Later Plays reuse these copies, so a shader assigned earlier stays on them.
			if (this.mInstancedMaterials == null)
			{
				this.mInstancedMaterials = UnityUtil.InstanceMaterials(renderer, null);
			}
			renderer.materials = this.mInstancedMaterials;
			this.mStatus = ShaderReplacer.Status.Playing;
			this.mElapsedTime = 0f;
			this.mRate = 0f;
			// Hooks get rate 0 at once, so the start of the effect shows before the next Update.
			for (int i = 0; i < this.mInstancedMaterials.Length; i++)
			{
				Material material = this.mInstancedMaterials[i];
				if (material)
				{
					if (replaceShader)
					{
						material.shader = replaceShader;
					}
					this.OnReplaceShader(material);
					this.OnPlayingShader(material, this.mRate);
				}
			}
			// No ramp: Playing at rate 1 switches to Replaced right away.
			if (this.playDuration <= 0f)
			{
				this.mRate = 1f;
				this.Playing();
			}
		}

		/// <summary>
		/// Passes the current rate to every instanced material; at 1 it zeroes elapsed time so the
		/// Replaced hold starts from zero.
		/// </summary>
		protected virtual void Playing()
		{
			for (int i = 0; i < this.mInstancedMaterials.Length; i++)
			{
				Material material = this.mInstancedMaterials[i];
				this.OnPlayingShader(material, this.mRate);
			}
			if (this.mRate >= 1f)
			{
				this.mElapsedTime = 0f;
				this.mStatus = ShaderReplacer.Status.Replaced;
			}
		}

		/// <summary>
		/// Returns early when nothing is playing or the renderer or instanced materials are gone;
		/// otherwise the stop ramp starts from rate 0 whichever phase was active.
		/// </summary>
		public virtual void Stop(bool immediate = false)
		{
			if (this.status == ShaderReplacer.Status.None)
			{
				return;
			}
			if (!this.renderer)
			{
				return;
			}
			if (this.mInstancedMaterials == null)
			{
				return;
			}
			this.mStatus = ShaderReplacer.Status.Stopping;
			this.mRate = 0f;
			this.mElapsedTime = 0f;
			// Immediate or zero duration: Stopping at rate 1 calls Restore within this same call.
			if (this.stopDuration <= 0f || immediate)
			{
				this.mRate = 1f;
				this.Stopping();
			}
		}

		protected virtual void Stopping()
		{
			for (int i = 0; i < this.mInstancedMaterials.Length; i++)
			{
				Material material = this.mInstancedMaterials[i];
				this.OnStoppingShader(material, this.mRate);
			}
			if (this.mRate >= 1f)
			{
				this.Restore();
			}
		}

		/// <summary>
		/// Reassigns the materials recorded by Play and sets status to None; the instanced
		/// materials are kept for the next Play, not destroyed.
		/// </summary>
		public virtual void Restore()
		{
			if (!this.renderer)
			{
				return;
			}
			if (this.mInstancedMaterials == null)
			{
				return;
			}
			this.renderer.materials = this.mOriginMaterials;
			for (int i = 0; i < this.mOriginMaterials.Length; i++)
			{
				Material material = this.mOriginMaterials[i];
				if (material)
				{
					// The restore hook is what runs on each original material here.
					this.OnRestoreShader(material);
				}
			}
			this.mStatus = ShaderReplacer.Status.None;
		}

		/// <summary>
		/// A renderer qualifies when its type equals or derives from any listed type; an empty
		/// array matches no renderer.
		/// </summary>
		public virtual void PlayAllChildren(bool includeInactive, params Type[] rendererTypes)
		{
			if (this.attachToAllChildren)
			{
				this.PlayAllChildren_Attach(includeInactive, rendererTypes);
			}
			else
			{
				this.PlayAllChildren_Exist(includeInactive, rendererTypes);
			}
		}

		/// <summary>
		/// Only drives replacers already in the hierarchy, this one included, whose type is this
		/// runtime type or a subclass and whose renderer is set; all found replacers are stopped
		/// immediately first, then the qualifying ones receive these settings and Play.
		/// </summary>
		private void PlayAllChildren_Exist(bool includeInactive, params Type[] rendererTypes)
		{
			this.mChildren.Clear();
			base.GetComponentsInChildren<ShaderReplacer>(includeInactive, this.mChildren);
			this._StopAllChildren(true);
			Type type = base.GetType();
			for (int i = 0; i < this.mChildren.Count; i++)
			{
				ShaderReplacer shaderReplacer = this.mChildren[i];
				Type type2 = shaderReplacer.GetType();
				if (type2 == type || type2.IsSubclassOf(type))
				{
					Renderer renderer = shaderReplacer.renderer;
					if (renderer)
					{
						Type type3 = renderer.GetType();
						bool flag = true;
						for (int j = 0; j < rendererTypes.Length; j++)
						{
							if (type3 == rendererTypes[j] || type3.IsSubclassOf(rendererTypes[j]))
							{
								flag = false;
								break;
							}
						}
						if (!flag)
						{
							shaderReplacer.CopyFrom(this);
							shaderReplacer.Play(renderer);
						}
					}
				}
			}
			this.mChildren.Clear();
			this.mRendererList.Clear();
		}

		/// <summary>
		/// Stops every child replacer immediately, then gets or adds a replacer of this runtime
		/// type on each qualifying renderer and plays it with these settings.
		/// </summary>
		private void PlayAllChildren_Attach(bool includeInactive, params Type[] rendererTypes)
		{
			this.StopAllChildren(true);
			this.mRendererList.Clear();
			base.GetComponentsInChildren<Renderer>(includeInactive, this.mRendererList);
			Type type = base.GetType();
			for (int i = 0; i < this.mRendererList.Count; i++)
			{
				Renderer renderer = this.mRendererList[i];
				Type type2 = renderer.GetType();
				bool flag = true;
				for (int j = 0; j < rendererTypes.Length; j++)
				{
					if (type2 == rendererTypes[j] || type2.IsSubclassOf(rendererTypes[j]))
					{
						flag = false;
						break;
					}
				}
				if (!flag)
				{
					ShaderReplacer shaderReplacer = ShaderReplacer.SetupShaderReplacer(this.mRendererList[i], type);
					shaderReplacer.CopyFrom(this);
					shaderReplacer.Play(this.mRendererList[i]);
				}
			}
			this.mChildren.Clear();
			this.mRendererList.Clear();
		}

		/// <summary>
		/// Stops every ShaderReplacer below this object, inactive ones and any subtype included.
		/// </summary>
		public virtual void StopAllChildren(bool immediate = true)
		{
			this.mChildren.Clear();
			base.GetComponentsInChildren<ShaderReplacer>(true, this.mChildren);
			this._StopAllChildren(immediate);
			this.mChildren.Clear();
			this.mRendererList.Clear();
		}

		private void _StopAllChildren(bool immediate = true)
		{
			for (int i = 0; i < this.mChildren.Count; i++)
			{
				this.mChildren[i].Stop(immediate);
			}
		}

		private void ReleaseShaderReplacer()
		{
			if (this.renderer)
			{
				ShaderReplacer.mRendererDict.Remove(this.renderer);
			}
			ShaderReplacer.mReplacerDict.Remove(this);
		}

		/// <summary>
		/// In play mode a cached replacer for the renderer is returned at once; otherwise one of
		/// replacerType is found or added on the renderer's GameObject, and it is cached only in
		/// play mode.
		/// </summary>
		private static ShaderReplacer SetupShaderReplacer(Renderer renderer, Type replacerType)
		{
			ShaderReplacer shaderReplacer = null;
			if (Application.isPlaying && ShaderReplacer.mRendererDict.TryGetValue(renderer, out shaderReplacer))
			{
				return shaderReplacer;
			}
			shaderReplacer = (renderer.gameObject.GetComponent(replacerType) as ShaderReplacer);
			if (!shaderReplacer)
			{
				shaderReplacer = (renderer.gameObject.AddComponent(replacerType) as ShaderReplacer);
			}
			if (Application.isPlaying)
			{
				ShaderReplacer.mRendererDict.Add(renderer, shaderReplacer);
				ShaderReplacer.mReplacerDict.Add(shaderReplacer, renderer);
			}
			// Binding the renderer here is what lets PlayAllChildren_Exist pick this replacer up
			// later.
			if (shaderReplacer.renderer != renderer)
			{
				shaderReplacer.renderer = renderer;
			}
			return shaderReplacer;
		}
	}
}
