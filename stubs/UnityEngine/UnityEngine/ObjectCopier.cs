// Part of the Unity stand-in (no Unity type): what Unity's serializer does for Instantiate and
// for a new component. A copy gets the serialized fields of its original (public fields and
// [SerializeField] private ones, not [NonSerialized] or readonly ones, of the types Unity
// serializes); references to objects inside the copied hierarchy point at the copies, the others
// stay. Serialized fields left null are filled as the serializer fills them: strings empty,
// arrays and lists empty, serializable classes new.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCopier
	{
		const int kMaxDepth = 7;
		const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, FieldInfo[]> sSerializedFields = new Dictionary<Type, FieldInfo[]>();

		#region Instantiate
		public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");

			GameObject source = original as GameObject;
			if (source == null && original is Component)
				source = ((Component)original).gameObject;

			if (source == null)
			{
				Object copy = (Object)NewInstance(original.GetType());
				CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject)
				{
					UnityPlayer.SendMessageTo(copy, "Awake", null);
					UnityPlayer.SendMessageTo(copy, "OnEnable", null);
				}
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneHierarchy(source, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map, 0);
			}
			clone.name = source.name + "(Clone)";
			foreach (object copy in map.Values)
			{
				if (copy is GameObject)
					((GameObject)copy).mIsAsset = false;
			}

			Transform t = clone.transform;
			Transform st = source.transform;
			if (parent != null)
			{
				t.mParent = parent;
				parent.mChildren.Add(t);
				if (position.HasValue)
				{
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
				else if (worldSpace)
				{
					t.position = st.position;
					t.rotation = st.rotation;
				}
			}
			else
			{
				clone.MoveToScene(SceneManagement.SceneManager.newObjectScene);
				if (position.HasValue)
				{
					t.position = position.Value;
					t.rotation = rotation.Value;
				}
			}

			UnityPlayer.UpdateActivation(clone);
			return (Object)map[original];
		}

		static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
		{
			Transform st = source.transform;
			GameObject clone = new GameObject(source.name, true, st is RectTransform ? new[] { typeof(RectTransform) } : null);
			map[source] = clone;
			clone.SetActiveRaw(source.activeSelf);
			clone.tag = source.tag;
			clone.layer = source.layer;
			clone.isStatic = source.isStatic;
			clone.hideFlags = source.hideFlags;

			Transform t = clone.transform;
			map[st] = t;
			t.localPosition = st.localPosition;
			t.localRotation = st.localRotation;
			t.localScale = st.localScale;
			if (st is RectTransform)
			{
				RectTransform sr = (RectTransform)st, r = (RectTransform)t;
				r.anchorMin = sr.anchorMin;
				r.anchorMax = sr.anchorMax;
				r.pivot = sr.pivot;
				r.sizeDelta = sr.sizeDelta;
			}

			foreach (Component c in source.mComponents)
			{
				if (c is Transform || c.mDestroyed)
					continue;

				Component copy = (Component)NewInstance(c.GetType());
				copy.Attach(clone);
				if (c is Behaviour)
					((Behaviour)copy).SetEnabledRaw(((Behaviour)c).enabled);
				clone.mComponents.Add(copy);
				map[c] = copy;
			}

			foreach (Transform child in st.mChildren)
			{
				GameObject childClone = CloneHierarchy(child.gameObject, map);
				childClone.transform.mParent = t;
				t.mChildren.Add(childClone.transform);
			}

			return clone;
		}
		#endregion

		#region Fields
		/// <summary>
		/// Fills the serialized fields that a new component leaves null, as the serializer does.
		/// </summary>
		public static void PrepareSerializedFields(object target)
		{
			foreach (FieldInfo field in SerializedFields(target.GetType()))
			{
				if (field.DeclaringType.Assembly != typeof(Object).Assembly && field.GetValue(target) == null)
					field.SetValue(target, DefaultValue(field.FieldType, 0));
			}
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo field in SerializedFields(source.GetType()))
				field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map, depth));
		}

		static object CopyValue(object value, Type type, Dictionary<object, object> map, int depth)
		{
			if (value == null)
				return DefaultValue(type, depth);

			if (value is Object)
			{
				Object obj = (Object)value;
				if (!obj)
					return null;

				object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}

			Type valueType = value.GetType();
			if (valueType.IsPrimitive || valueType.IsEnum || value is string || valueType.IsValueType)
				return value;

			if (valueType.IsArray)
			{
				Array array = (Array)value;
				Type element = valueType.GetElementType();
				Array copy = Array.CreateInstance(element, array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1), i);
				return copy;
			}

			if (IsList(valueType))
			{
				Type element = valueType.GetGenericArguments()[0];
				IList copy = (IList)Activator.CreateInstance(valueType);
				foreach (object item in (IList)value)
					copy.Add(CopyValue(item, element, map, depth + 1));
				return copy;
			}

			if (depth >= kMaxDepth)
				return null;

			// The copy is built as the value's own runtime type, so a derived instance held in a
			// base-typed field stays derived; Unity's serializer, for fields without
			// SerializeReference, rebuilds it as the field's declared type.
			object result = NewInstance(valueType);
			CopyFields(value, result, map, depth + 1);
			return result;
		}

		static object DefaultValue(Type type, int depth)
		{
			if (type == typeof(string))
				return string.Empty;

			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);

			if (IsList(type))
				return Activator.CreateInstance(type);

			if (typeof(Object).IsAssignableFrom(type) || type.IsValueType || depth >= kMaxDepth || type.IsAbstract || !IsMarkedSerializable(type))
				return null;

			object result = NewInstance(type);
			foreach (FieldInfo field in SerializedFields(type))
			{
				if (field.GetValue(result) == null)
					field.SetValue(result, DefaultValue(field.FieldType, depth + 1));
			}
			return result;
		}

		static object NewInstance(Type type)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		/// <summary>The types whose fields hold the player's own bookkeeping, never copied.</summary>
		static bool IsCoreType(Type type)
		{
			return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)
				|| type == typeof(ScriptableObject) || type == typeof(Transform) || type == typeof(GameObject);
		}

		static bool IsMarkedSerializable(Type type)
		{
			return (type.Attributes & TypeAttributes.Serializable) != 0;
		}

		static bool IsList(Type type)
		{
			return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			lock (sSerializedFields)
			{
				if (sSerializedFields.TryGetValue(type, out fields))
					return fields;
			}

			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
			{
				// The engine's own components keep all their state, as Unity copies its native side.
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in t.GetFields(kFields))
				{
					if (field.IsInitOnly || field.IsLiteral || (field.Attributes & FieldAttributes.NotSerialized) != 0)
						continue;

					if (!engine && !field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
						continue;

					if (IsSerializableType(field.FieldType, true))
						list.Add(field);
				}
			}

			fields = list.ToArray();
			lock (sSerializedFields)
				sSerializedFields[type] = fields;
			return fields;
		}

		static bool IsSerializableType(Type type, bool allowCollection)
		{
			if (typeof(Object).IsAssignableFrom(type))
				return true;

			if (type.IsPrimitive || type.IsEnum || type == typeof(string))
				return true;

			if (type.IsArray)
				return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);

			if (IsList(type))
				return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);

			if (type.IsInterface || type.IsAbstract || typeof(Delegate).IsAssignableFrom(type))
				return false;

			return IsMarkedSerializable(type) && !(type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type));
		}
		#endregion
	}
}
