// Stand-in for Unity's UnityEngine.Object: names, instance ids, the null check that a destroyed
// object passes, Instantiate (a copy of a hierarchy and its components' serialized fields),
// Destroy at the end of the frame, DontDestroyOnLoad and the FindObjectOfType searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int sNextInstanceId;

		internal bool mDestroyed;
		internal bool mDestroyPending;
		string mName = string.Empty;
		readonly int mInstanceId = --sNextInstanceId;

		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return mName;
		}

		internal virtual void SetName(string value)
		{
			mName = value ?? string.Empty;
		}

		public int GetInstanceID()
		{
			return mInstanceId;
		}

		internal bool isAlive { get { return !mDestroyed; } }

		/// <summary>
		/// An object equals itself, and a destroyed one equals null; two objects are never equal,
		/// so that lists of objects find the very one asked for.
		/// </summary>
		public override bool Equals(object other)
		{
			if (ReferenceEquals(this, other))
				return true;

			return ReferenceEquals(other, null) && mDestroyed;
		}

		public override int GetHashCode()
		{
			return mInstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		static bool IsNullOrDestroyed(Object o)
		{
			return ReferenceEquals(o, null) || o.mDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNullOrDestroyed(a);
			bool bNull = IsNullOrDestroyed(b);
			// When both sides are null or destroyed this answers true, so two different destroyed
			// objects count as equal here; Unity compares the instance ids of any two non-null
			// references, so they differ there.
			if (aNull || bNull)
				return aNull && bNull;

			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNullOrDestroyed(o);
		}

		#region Instantiate
		public static Object Instantiate(Object original)
		{
			return ObjectCopier.Instantiate(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return ObjectCopier.Instantiate(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return ObjectCopier.Instantiate(original, parent, instantiateInWorldSpace, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return ObjectCopier.Instantiate(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return ObjectCopier.Instantiate(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Instantiate((Object)original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation, parent);
		}
		#endregion

		#region Destroy
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNullOrDestroyed(obj))
				return;

			UnityPlayer.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNullOrDestroyed(obj))
				return;

			// allowDestroyingAssets is never read or passed on here; Unity refuses to destroy an
			// asset, and logs an error, unless that argument is true.
			obj.DestroyNow();
		}

		/// <summary>
		/// Ends the object: components and game objects send their last messages first.
		/// </summary>
		internal virtual void DestroyNow()
		{
			mDestroyed = true;
			UnityPlayer.Unregister(this);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNullOrDestroyed(target))
				return;

			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;

			if (go != null)
				go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.dontDestroyOnLoadScene);
		}
		#endregion

		#region Find
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in UnityPlayer.EnumerateObjects(type, false))
				return o;

			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return UnityPlayer.ToTypedArray(UnityPlayer.EnumerateObjects(type, false), type);
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
		#endregion
	}
}
