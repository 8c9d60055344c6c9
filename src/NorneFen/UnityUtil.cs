using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace NorneFen
{
	/// <summary>
	/// Helpers over Unity's objects: hierarchy walks and paths, components, scenes, materials and
	/// waits.
	/// </summary>
	public static class UnityUtil
	{
		private static StringBuilder sb = new StringBuilder();

		#region Wait
		/// <summary>
		/// A wait for coroutines; realtime waits unscaled time, so it runs on while the game is
		/// paused by the time scale.
		/// </summary>
		public static object WaitForSeconds(float seconds, bool realtime = false)
		{
			if (realtime)
				return new WaitForSecondsRealtime(seconds);

			return new WaitForSeconds(seconds);
		}
		#endregion

		#region Hierarchy
		/// <summary>
		/// The names from the root down to the transform, joined by '/', e.g. "Root/Panel/Button".
		/// </summary>
		public static string GetHierarchyPath(this Transform transform)
		{
			if (!transform)
				return "null";

			lock (sb)
			{
				sb.Length = 0;
				for (Transform t = transform; t; t = t.parent)
				{
					if (sb.Length > 0)
						sb.Insert(0, '/');
					sb.Insert(0, t.name);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// The first T on the transform or on one of its parents.
		/// </summary>
		public static T FindInParents<T>(this Transform transform) where T : class
		{
			for (Transform t = transform; t; t = t.parent)
			{
				var component = t.GetComponent(typeof(T)) as T;
				if (component != null)
					return component;
			}

			return null;
		}

		/// <summary>
		/// Adds every T on the transform and on its parents to results, nearest first.
		/// </summary>
		public static void GetComponentsInParents<T>(this Transform transform, List<T> results) where T : class
		{
			for (Transform t = transform; t; t = t.parent)
			{
				var components = t.GetComponents(typeof(T));
				for (int i = 0; i < components.Length; ++i)
					results.Add(components[i] as T);
			}
		}

		/// <summary>
		/// Fills hierarchy with the transform and its parents, nearest first, up to and including
		/// the first one that has a T. False (with the whole chain up to the root) when none has.
		/// </summary>
		public static bool GetHierarchyUntil<T>(this Transform transform, List<Transform> hierarchy) where T : class
		{
			hierarchy.Clear();
			for (Transform t = transform; t; t = t.parent)
			{
				hierarchy.Add(t);
				if (t.GetComponent(typeof(T)) as T != null)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Rebuilds a chain of transforms (nearest first, as GetHierarchyUntil gives it) as empty
		/// objects under parent, keeping each one's name, layer, active state and local placement
		/// (rect too), and returns the copy of the first, the innermost.
		/// </summary>
		public static Transform CopyHierarchy(this List<Transform> hierarchy, Transform parent)
		{
			Transform copyParent = parent;
			for (int i = hierarchy.Count - 1; i >= 0; --i)
			{
				Transform source = hierarchy[i];
				var sourceRect = source as RectTransform;

				GameObject go = sourceRect ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
				go.layer = source.gameObject.layer;

				Transform copy = go.transform;
				copy.SetParent(copyParent, false);
				copy.localPosition = source.localPosition;
				copy.localRotation = source.localRotation;
				copy.localScale = source.localScale;

				var copyRect = copy as RectTransform;
				if (sourceRect && copyRect)
				{
					copyRect.anchorMin = sourceRect.anchorMin;
					copyRect.anchorMax = sourceRect.anchorMax;
					copyRect.pivot = sourceRect.pivot;
					copyRect.sizeDelta = sourceRect.sizeDelta;
					copyRect.anchoredPosition = sourceRect.anchoredPosition;
				}

				go.SetActive(source.gameObject.activeSelf);
				copyParent = copy;
			}

			return copyParent;
		}

		/// <summary>
		/// True when child is parent itself or lies anywhere under it.
		/// </summary>
		public static bool IsChild(this Transform parent, Transform child)
		{
			if (!parent || !child)
				return false;

			return child.IsChildOf(parent);
		}

		public static bool IsActiveInHierarchy(Transform transform)
		{
			return transform && transform.gameObject.activeInHierarchy;
		}

		/// <summary>
		/// Destroys every child; while not playing they go at once, in play at the end of the frame.
		/// </summary>
		public static void ClearChildren(this Transform transform)
		{
			if (!transform)
				return;

			for (int i = transform.childCount - 1; i >= 0; --i)
			{
				GameObject child = transform.GetChild(i).gameObject;
				if (Application.isPlaying)
					Object.Destroy(child);
				else
					Object.DestroyImmediate(child);
			}
		}

		public static Vector3 GetWorldScale(this Transform transform)
		{
			return transform.lossyScale;
		}
		#endregion

		#region Component
		/// <summary>
		/// The first component of the object that is a T, interfaces included.
		/// </summary>
		public static T GetComponent<T>(GameObject gameObject) where T : class
		{
			if (!gameObject)
				return null;

			return gameObject.GetComponent(typeof(T)) as T;
		}

		public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (!component)
				component = gameObject.AddComponent<T>();

			return component;
		}

		public static T GetOrAddComponent<T>(this Component component) where T : Component
		{
			return component.gameObject.GetOrAddComponent<T>();
		}

		/// <summary>
		/// The transform of a component or game object; null for anything else.
		/// </summary>
		public static Transform GetTransform(this object obj)
		{
			var component = obj as Component;
			if (component)
				return component.transform;

			var gameObject = obj as GameObject;
			return gameObject ? gameObject.transform : null;
		}

		/// <summary>
		/// A name for an object in logs: the hierarchy path of a component or game object, the
		/// text of anything else.
		/// </summary>
		public static string GetObjectDisplay(this object obj)
		{
			if (obj == null)
				return "null";

			var component = obj as Component;
			if (!ReferenceEquals(component, null))
				return component ? component.transform.GetHierarchyPath() + " (" + obj.GetType().Name + ")" : "destroyed (" + obj.GetType().Name + ")";

			var gameObject = obj as GameObject;
			if (!ReferenceEquals(gameObject, null))
				return gameObject ? gameObject.transform.GetHierarchyPath() : "destroyed (GameObject)";

			return obj.ToString();
		}
		#endregion

		#region Scene
		/// <summary>
		/// The index of the loaded scene of that name among the open scenes, or -1.
		/// </summary>
		public static int GetAddedScene(string sceneName)
		{
			for (int i = 0; i < SceneManager.sceneCount; ++i)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				if (scene.isLoaded && scene.name == sceneName)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Makes the loaded scene of that name the active one; false when it is not open.
		/// </summary>
		public static bool SetActiveScene(string sceneName)
		{
			int index = GetAddedScene(sceneName);
			if (index < 0)
				return false;

			return SceneManager.SetActiveScene(SceneManager.GetSceneAt(index));
		}
		#endregion

		#region Material
		/// <summary>
		/// Copies of the renderer's shared materials, from the pool when one is given; the copies
		/// belong to the caller (DestroyMaterials).
		/// </summary>
		public static Material[] InstanceMaterials(Renderer renderer, MaterialPool pool)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			var materials = new Material[sharedMaterials.Length];
			for (int i = 0; i < sharedMaterials.Length; ++i)
			{
				if (!sharedMaterials[i])
					continue;

				materials[i] = pool != null ? pool.New(sharedMaterials[i]) : new Material(sharedMaterials[i]);
			}

			return materials;
		}

		public static void DestroyMaterials(Material[] materials)
		{
			for (int i = 0; i < materials.Length; ++i)
			{
				if (!materials[i])
					continue;

				if (Application.isPlaying)
					Object.Destroy(materials[i]);
				else
					Object.DestroyImmediate(materials[i]);
				materials[i] = null;
			}
		}
		#endregion
	}
}
