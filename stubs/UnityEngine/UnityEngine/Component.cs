// Stand-in for Unity's UnityEngine.Component: a part of a game object; its searches go to its
// game object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Every tag, search and message call goes to the game object that Attach sets. Before Attach,
	/// transform is null and the name is kept on the object itself, while the other calls throw a
	/// NullReferenceException. In Unity, by contrast, a component is never without its game object.
	/// </summary>
	public class Component : Object
	{
		GameObject mGameObject;

		internal void Attach(GameObject go)
		{
			mGameObject = go;
		}

		public GameObject gameObject { get { return mGameObject; } }

		public Transform transform { get { return mGameObject != null ? mGameObject.transform : null; } }

		internal override string GetName()
		{
			return mGameObject != null ? mGameObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if (mGameObject != null)
				mGameObject.name = value;
			else
				base.SetName(value);
		}

		public string tag
		{
			get { return mGameObject.tag; }
			set { mGameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return mGameObject.CompareTag(tag);
		}

		public Component GetComponent(Type type)
		{
			return mGameObject.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return mGameObject.GetComponent<T>();
		}

		public Component GetComponent(string type)
		{
			return mGameObject.GetComponent(type);
		}

		public Component[] GetComponents(Type type)
		{
			return mGameObject.GetComponents(type);
		}

		public T[] GetComponents<T>()
		{
			return mGameObject.GetComponents<T>();
		}

		public void GetComponents(Type type, List<Component> results)
		{
			mGameObject.GetComponents(type, results);
		}

		public void GetComponents<T>(List<T> results)
		{
			mGameObject.GetComponents(results);
		}

		public Component GetComponentInChildren(Type type)
		{
			return mGameObject.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return mGameObject.GetComponentInChildren(type, includeInactive);
		}

		public T GetComponentInChildren<T>()
		{
			return mGameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return mGameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return mGameObject.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return mGameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return mGameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return mGameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void GetComponentsInChildren<T>(List<T> results)
		{
			mGameObject.GetComponentsInChildren(results);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			mGameObject.GetComponentsInChildren(includeInactive, results);
		}

		public Component GetComponentInParent(Type type)
		{
			return mGameObject.GetComponentInParent(type);
		}

		public T GetComponentInParent<T>()
		{
			return mGameObject.GetComponentInParent<T>();
		}

		public T[] GetComponentsInParent<T>()
		{
			return mGameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return mGameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			mGameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			mGameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			mGameObject.SendMessage(methodName, value, options);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			mGameObject.SendMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			mGameObject.BroadcastMessage(methodName, parameter, options);
		}

		internal override void DestroyNow()
		{
			UnityPlayer.DestroyComponent(this);
		}
	}
}
