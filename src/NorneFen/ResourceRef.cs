// usage
//   resourcePath : resource path like "Avatar/Rat"
//
// 	  resourceRef = new ResourceRef<GameObject>();
//	  resourceRef.resourcePath = "Avatar/Rat";

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NorneFen {
	/// <summary>
	/// Untyped base that holds the serialized name, path and guid plus loading flags, so lists of
	/// differently typed references can be handled together.
	/// </summary>
	[System.Serializable]
	public abstract class ResourceRefBase {
		/// <summary>
		/// When set, loads go through AssetBundleManager using both resourcePath and resourceName;
		/// otherwise Resources uses the path alone, with its extension removed.
		/// </summary>
		public bool isAssetBundle = false;
		/// <summary>
		/// Chooses ObjectCacheManager over Util.Generic for instantiation; UnloadResource destroys
		/// through ObjectCacheManager in both cases.
		/// </summary>
		public bool useCache = true;

		[Resource(ResourceAttribute.Type.Name)]
		public string resourceName;
		[Resource(ResourceAttribute.Type.Path)]
		public string resourcePath;

		public string resourceGuid;

		public abstract Type resourceType { get; }

		public abstract object prefabObject { get; set; }

		public abstract bool isLoaded { get; }

		public abstract bool isInstantiated { get; }

		public abstract void MakeReference();

		public abstract void Load();

		/// <summary>
		/// Null entries are skipped, and every other entry runs its own MakeReference.
		/// </summary>
		public static void MakeReferences(IList<ResourceRefBase> list) {
			foreach (ResourceRefBase each in list) {
				if (each != null)
					each.MakeReference();
			}
		}

		/// <summary>
		/// The foreach casts every element to ResourceRefBase, so a non-null element of another
		/// type throws InvalidCastException.
		/// </summary>
		public static void MakeReferences(Array array) {
			foreach (ResourceRefBase each in array) {
				if (each != null)
					each.MakeReference();
			}
		}
	}

	[System.Serializable]
	public class ResourceRef<T> : ResourceRefBase where T : UnityEngine.Object {
		/// <summary>
		/// The instantiated copy. It is not serialized, so it lasts only for the session and is
		/// cleared by UnloadResource.
		/// </summary>
		[NonSerialized]
		T mResource;

		public override Type resourceType {
			get {
				return typeof(T);
			}
		}

		/// <summary>
		/// The loaded source object, also not serialized; isLoaded tests this field while
		/// isInstantiated tests mResource.
		/// </summary>
		[NonSerialized]
		T mPrefab;

		public override bool isLoaded {
			get { return this.prefab != null; }
		}

		public override bool isInstantiated {
			get { return this.resource != null; }
		}

		public T resource {
			get { return this.mResource; }
		}

		public override object prefabObject {
			get { return this.prefab; }
			// A value that is not a T becomes null here, which clears both name and path; a T
			// calls MakeReference.
			set {
				this.mPrefab = value as T;
				if (this.mPrefab == null) {
					this.resourceName = string.Empty;
					this.resourcePath = string.Empty;
				}
				else {
					this.MakeReference();
				}
			}
		}

		public T prefab {
			get { return this.mPrefab; }
		}

		public override void Load() {
			this.LoadResource(false);
		}

		/// 
		/// Load and instantiate resource
		/// 
		public T LoadResource() {
			return this.LoadResource(true);
		}

		/// <summary>
		/// Returns an existing instance unchanged, so repeated calls make only one copy. For a
		/// Component prefab, its GameObject is cloned and the T component is fetched from the
		/// clone. A GameObject prefab is cloned directly. Any other T, such as a Texture, is never
		/// cloned, and the result stays null.
		/// </summary>
		T Instantiate() {
			if (this.mResource != null)
				return this.mResource;

			if (mPrefab is Component) {
				if (this.useCache)
					this.mResource = ObjectCacheManager.instance.Instantiate((this.mPrefab as Component).gameObject).GetComponent(this.resourceType) as T;
				else
					this.mResource = NorneFen.Util.Generic.Instantiate((this.mPrefab as Component).gameObject).GetComponent(this.resourceType) as T;
			}
			else if (mPrefab is GameObject) {
				if (this.useCache)
					this.mResource = ObjectCacheManager.instance.Instantiate(this.mPrefab as GameObject) as T;
				else
					this.mResource = NorneFen.Util.Generic.Instantiate(this.mPrefab as GameObject) as T;
			}

			return this.mResource;
		}

		public override void MakeReference() {
			this.MakeReference(true);
		}

		public void MakeReference(bool resetInvalid) {

		}

		public T LoadResource(bool instantiate)
		{
			// Loads only when no prefab is held, so later calls reuse it. The last extension is
			// stripped: 'Avatar/Rat.prefab' becomes 'Avatar/Rat'. Any dot that remains fails with
			// an error and null, for example 'a.b.prefab' becomes 'a.b', and '.prefab' keeps its
			// leading dot.
			if (this.mPrefab == null) {
				string tmp1 = (this.resourcePath == null) ? string.Empty : this.resourcePath;
				int tmp2 = tmp1.LastIndexOf(".");
				if (tmp2 > 0)
					tmp1 = tmp1.Substring(0, tmp2);

				if (tmp1.IndexOf(".") >= 0) {
					LogMon.LogError("ResourceRef.LoadResource() error : resourcePath(" + this.resourcePath + ") is not valid !!!");
					return null;
				}

				// Asset bundles receive the unstripped path plus the name, while Resources
				// receives the stripped path.
				if (this.isAssetBundle)
					this.mPrefab = AssetBundleManager.instance.LoadAsset(this.resourcePath, this.resourceName, typeof(T)) as T;
				else
					this.mPrefab = Resources.Load<T>(tmp1);

				// A failure is logged only in play mode and only when a path was given; an empty
				// path returns null silently.
				if (!this.mPrefab && !string.IsNullOrEmpty(tmp1) && Application.isPlaying)
					LogMon.LogError("ResourceRef.LoadResource error : can't load resource '" + tmp1 + "' !!!");
			}

			return (instantiate) ? Instantiate() : this.mPrefab;
		}

		/// <summary>
		/// Coroutine form. If progress is given, it is a one-element array that receives 0, then
		/// the request's progress after each frame, and finally 1. Unlike the synchronous path, it
		/// skips an empty path and does not reject extra dots. The result is read afterwards
		/// through prefab or resource.
		/// </summary>
		public IEnumerator LoadResourceAsync(bool instantiate, float[] progress = null) {
			if (progress != null)
				progress[0] = 0f;

			if (!string.IsNullOrEmpty(this.resourcePath) && this.mPrefab == null) {
				string tmp1 = (this.resourcePath == null) ? string.Empty : this.resourcePath;
				int tmp2 = tmp1.LastIndexOf(".", StringComparison.Ordinal);
				if (tmp2 > 0)
					tmp1 = tmp1.Substring(0, tmp2);

				if (this.isAssetBundle) {
					AssetBundleLoadAssetOperation request = AssetBundleManager.instance.LoadAssetAsync(this.resourcePath, this.resourceName, typeof(T));

					while (!request.IsDone()) {
						yield return null;
						if (progress != null)
							progress[0] = request.Progress;
					}

					this.mPrefab = request.GetAsset<T>();
				}
				else {
					ResourceRequest request = Resources.LoadAsync<T>(tmp1);

					while (!request.isDone) {
						yield return null;
						if (progress != null)
							progress[0] = request.progress;
					}

					this.mPrefab = request.asset as T;
				}

				if (!this.mPrefab && !string.IsNullOrEmpty(tmp1) && Application.isPlaying)
					LogMon.LogError("ResourceRef.LoadResource error : can't load resource '" + tmp1 + "' !!!");
			}

			if (progress != null)
				progress[0] = 1f;

			// Instantiate runs even when nothing was loaded; with a null prefab, resource stays
			// null.
			if (instantiate)
				Instantiate();
		}

		/// <summary>
		/// Destroys the instance's GameObject through ObjectCacheManager and then drops the prefab,
		/// so the next load fetches it again. An instance that is neither a Component nor a
		/// GameObject is only forgotten.
		/// </summary>
		public void UnloadResource() {
			if (this.mResource != null) {
				if (mResource is Component)
					ObjectCacheManager.Destroy((this.mResource as Component).gameObject);
				else if (mResource is GameObject)
					ObjectCacheManager.Destroy(this.mResource as GameObject);
				this.mResource = null;
			}

			if (this.mPrefab != null) {
				this.mPrefab = null;
			}
		}
	}


	//------------------------------------------------------
	//	ResourceRef
	//------------------------------------------------------
	[System.Serializable]
	public class ResourceReference : ResourceRef<Object> {
	}

	/// <summary>
	/// Non-generic subclasses that fix T for common resource kinds.
	/// </summary>
	[System.Serializable]
	public class GameObjectRef : ResourceRef<GameObject> {
	}

	[System.Serializable]
	public class TextureRef : ResourceRef<Texture> {
	}

	[System.Serializable]
	public class SpriteRef : ResourceRef<Sprite> {
	}
}
