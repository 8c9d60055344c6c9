// Stand-in for Unity's UnityEngine.GameObject: its components (the Transform first), active
// state, tag, layer, the component searches and the scene it belongs to. A game object made
// while the player runs lives in the active scene; one made by UnityPlayer.NewPrefab is an asset
// that gets no messages until it is instantiated.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal SceneData mScene;
		internal bool mIsAsset;
		bool mActiveSelf = true;
		string mTag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, UnityPlayer.creatingAsset, null)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, UnityPlayer.creatingAsset, components)
		{
		}

		internal GameObject(string name, bool asset, Type[] components)
		{
			this.name = name;
			mIsAsset = asset;
			Transform t = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.Attach(this);
			mComponents.Add(t);
			UnityPlayer.Register(this);
			if (!asset)
				MoveToScene(SceneManager.newObjectScene);

			if (components != null)
			{
				foreach (Type type in components)
				{
					if (!typeof(Transform).IsAssignableFrom(type))
						AddComponent(type);
				}
			}
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)mComponents[0]; } }

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (mDestroyed || !mActiveSelf)
					return false;

				Transform parent = transform.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// Scene objects, not assets, get the scripts' messages.
		/// </summary>
		internal bool isLive
		{
			get
			{
				GameObject root = transform.root.gameObject;
				return !root.mIsAsset && root.mScene != null && !mDestroyed;
			}
		}

		public bool isStatic { get; set; }

		/// <summary>
		/// Any int is stored here, while Unity logs an error for a layer outside 0 to 31 and keeps
		/// the old one.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted here, while Unity throws when a tag is set that is not defined in
		/// the tag manager.
		/// </summary>
		public string tag
		{
			get { return mTag; }
			set { mTag = value; }
		}

		/// <summary>
		/// This is a plain string comparison, so a tag that is not defined simply gives false here,
		/// while Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag)
		{
			return mTag == tag;
		}

		public Scene scene
		{
			get
			{
				SceneData data = transform.root.gameObject.mScene;
				return data != null ? data.handle : default(Scene);
			}
		}

		internal void MoveToScene(SceneData scene)
		{
			if (mScene != null)
				mScene.roots.Remove(this);

			mScene = scene;
			if (scene != null && transform.parent == null && !scene.roots.Contains(this))
				scene.roots.Add(this);
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value)
				return;

			mActiveSelf = value;
			UnityPlayer.UpdateActivation(this);
		}

		internal void SetActiveRaw(bool value)
		{
			mActiveSelf = value;
		}

		#region Components
		/// <summary>
		/// This stub does not check DisallowMultipleComponent, so a second instance is always
		/// added. An abstract type makes Activator.CreateInstance throw, while Unity logs an error
		/// and returns null.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			if (mDestroyed)
				return null;

			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				// A RectTransform replaces the plain Transform, as UI objects have it.
				if (componentType == typeof(RectTransform) && !(transform is RectTransform))
				{
					RectTransform rect = new RectTransform();
					rect.Attach(this);
					rect.CopyFrom(transform);
					mComponents[0] = rect;
				}
				return transform;
			}

			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (required.requiredComponent != null && GetComponent(required.requiredComponent) == null)
					AddComponent(required.requiredComponent);
			}

			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.Attach(this);
			ObjectCopier.PrepareSerializedFields(component);
			mComponents.Add(component);
			UnityPlayer.OnComponentAdded(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal void RemoveComponent(Component component)
		{
			mComponents.Remove(component);
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < mComponents.Count; i++)
			{
				Component c = mComponents[i];
				if (!c.mDestroyed && type.IsInstanceOfType(c))
					return c;
			}

			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(string type)
		{
			for (int i = 0; i < mComponents.Count; i++)
			{
				Component c = mComponents[i];
				if (!c.mDestroyed && (c.GetType().Name == type || c.GetType().FullName == type))
					return c;
			}

			return null;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			CollectComponents(type, result);
			return UnityPlayer.ToTypedArray(result, type) as Component[] ?? result.ToArray();
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents(result);
			return result.ToArray();
		}

		public void GetComponents(Type type, List<Component> results)
		{
			results.Clear();
			CollectComponents(type, results);
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			for (int i = 0; i < mComponents.Count; i++)
			{
				Component c = mComponents[i];
				if (!c.mDestroyed && c is T)
					results.Add((T)(object)c);
			}
		}

		void CollectComponents<T>(Type type, List<T> results) where T : class
		{
			for (int i = 0; i < mComponents.Count; i++)
			{
				Component c = mComponents[i];
				if (!c.mDestroyed && type.IsInstanceOfType(c))
					results.Add(c as T);
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				Component c = GetComponent(type);
				if (c != null)
					return c;
			}

			Transform t = transform;
			for (int i = 0; i < t.childCount; i++)
			{
				Component c = t.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null)
					return c;
			}

			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T), false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			CollectInChildren(type, includeInactive, result);
			return UnityPlayer.ToTypedArray(result, type) as Component[] ?? result.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			GetComponentsInChildren(false, results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			List<Component> found = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, found);
			foreach (Component c in found)
				results.Add((T)(object)c);
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> results)
		{
			if (!includeInactive && !activeInHierarchy)
				return;

			CollectComponents(type, results);
			Transform t = transform;
			for (int i = 0; i < t.childCount; i++)
				t.GetChild(i).gameObject.CollectInChildren(type, includeInactive, results);
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy && t.gameObject != this)
					continue;

				Component c = t.gameObject.GetComponent(type);
				if (c != null)
					return c;
			}

			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy)
					continue;

				foreach (Component c in t.gameObject.mComponents)
				{
					if (!c.mDestroyed && c is T)
						result.Add((T)(object)c);
				}
			}
			return result.ToArray();
		}
		#endregion

		#region Messages
		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in mComponents.ToArray())
			{
				MonoBehaviour behaviour = c as MonoBehaviour;
				if (behaviour != null && !behaviour.mDestroyed)
					received |= UnityPlayer.SendMessageTo(behaviour, methodName, value);
			}

			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Each object is sent the message with DontRequireReceiver, so options never leads to an
		/// error here, while Unity logs one under RequireReceiver when no object in the tree
		/// receives it.
		/// </summary>
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
			Transform t = transform;
			for (int i = 0; i < t.childCount; i++)
				t.GetChild(i).gameObject.BroadcastMessage(methodName, parameter, options);
		}
		#endregion

		#region Find
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;

			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in UnityPlayer.EnumerateRoots())
				{
					if (root.name != rootName || !root.activeInHierarchy)
						continue;

					if (slash < 0)
						return root;

					Transform found = root.transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
						return found.gameObject;
				}
				return null;
			}

			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				if (go.name == name)
					return go;
			}

			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				if (go.mTag == tag)
					return go;
			}

			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject go in UnityPlayer.EnumerateGameObjects(false))
			{
				if (go.mTag == tag)
					result.Add(go);
			}

			return result.ToArray();
		}

		/// <summary>
		/// A game object of the shape with a MeshFilter (the shape's mesh), a MeshRenderer with
		/// the default material and the matching collider, as Unity makes them.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = PrimitiveMesh.Get(type);
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = PrimitiveMesh.defaultMaterial;
			if (type == PrimitiveType.Cube)
				go.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Sphere)
				go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder)
				go.AddComponent<CapsuleCollider>();
			else
				go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}
		#endregion

		internal override void DestroyNow()
		{
			UnityPlayer.DestroyGameObject(this);
		}
	}
}
