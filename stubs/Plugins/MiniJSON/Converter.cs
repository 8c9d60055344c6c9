// Stand-in for the MiniJSON extension's MiniJSON.Converter: turns objects into the plain values
// that Json.Serialize writes (Dictionary<string, object>, List<object>, strings, numbers, bools)
// and writes such values, as Json.Deserialize or Json.NET read them, back into objects.
//
// The members of an object are its public fields and [SerializeField] fields, and for a class
// that is neither a UnityEngine.Object nor a Unity struct its public properties that can be both
// read and written; with onlyAttribute, only those of them marked [JSONData]. A
// UnityEngine.Object that an object refers to (other than the one being converted) is written as
// its name with referenceOuterObject, and left out without it. Writing back fills the objects
// that are already there (dictionary entries, members that hold objects) and makes the missing
// ones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Converter
	{
		private static readonly Assembly sUnityAssembly = typeof(UnityEngine.Object).Assembly;

		#region Object to plain values
		/// <summary>The value as plain values for Json.Serialize; null for null.</summary>
		public static object Serialize(object value, bool onlyAttribute = false, bool referenceOuterObject = false)
		{
			object plain;
			return ToPlain(value, value, onlyAttribute, referenceOuterObject, new List<object>(), out plain) ? plain : null;
		}

		/// <summary>The object's members by name, as plain values; null for null.</summary>
		public static Dictionary<string, object> SerializeClass(object obj, bool onlyAttribute, bool referenceOuterObject)
		{
			if (obj == null)
				return null;
			return ClassToPlain(obj, obj, onlyAttribute, referenceOuterObject, new List<object>());
		}

		/// <summary>
		/// Makes the plain value of value; false when it is left out (a UnityEngine.Object outside
		/// root without referenceOuterObject, or an object already being converted further up).
		/// </summary>
		private static bool ToPlain(object value, object root, bool onlyAttribute, bool referenceOuterObject, List<object> path, out object plain)
		{
			plain = null;
			if (value == null)
				return true;

			if (value is UnityEngine.Object && !ReferenceEquals(value, root))
			{
				UnityEngine.Object unityObject = (UnityEngine.Object)value;
				if (!referenceOuterObject)
					return false;
				plain = unityObject ? unityObject.name : null;
				return true;
			}

			if (value is string || value is bool || value is char || value is Enum || value is decimal || value is JToken || IsNumber(value))
			{
				plain = value;
				return true;
			}
			if (value is Guid || value is TimeSpan)
			{
				plain = value.ToString();
				return true;
			}
			if (value is DateTime)
			{
				plain = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
				return true;
			}

			// An object met again on the way down would never end.
			if (!value.GetType().IsValueType && path.Exists(x => ReferenceEquals(x, value)))
				return false;

			path.Add(value);
			try
			{
				if (value is IDictionary)
				{
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (DictionaryEntry entry in (IDictionary)value)
					{
						object item;
						if (ToPlain(entry.Value, root, onlyAttribute, referenceOuterObject, path, out item))
							dictionary[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = item;
					}
					plain = dictionary;
				}
				else if (value is IEnumerable)
				{
					List<object> list = new List<object>();
					foreach (object element in (IEnumerable)value)
					{
						object item;
						list.Add(ToPlain(element, root, onlyAttribute, referenceOuterObject, path, out item) ? item : null);
					}
					plain = list;
				}
				else
				{
					plain = ClassToPlain(value, root, onlyAttribute, referenceOuterObject, path);
				}
				return true;
			}
			finally
			{
				path.RemoveAt(path.Count - 1);
			}
		}

		private static Dictionary<string, object> ClassToPlain(object obj, object root, bool onlyAttribute, bool referenceOuterObject, List<object> path)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			bool onPath = path.Exists(x => ReferenceEquals(x, obj));
			if (!onPath)
				path.Add(obj);
			try
			{
				foreach (MemberInfo member in GetMembers(obj.GetType(), onlyAttribute))
				{
					object item;
					if (ToPlain(GetValue(member, obj), root, onlyAttribute, referenceOuterObject, path, out item))
						dictionary[member.Name] = item;
				}
			}
			finally
			{
				if (!onPath)
					path.RemoveAt(path.Count - 1);
			}
			return dictionary;
		}
		#endregion

		#region Plain values to object
		/// <summary>
		/// Writes value into to: a dictionary gets the entries (those it has are filled in place),
		/// an object its members, a list the elements; a value of another kind replaces to,
		/// converted to its type. With to null, to becomes value itself.
		/// </summary>
		public static void Deserialize(object value, ref object to)
		{
			if (to == null)
			{
				to = Plain(value);
				return;
			}
			to = ConvertTo(value, to.GetType(), to);
		}

		/// <summary>Sets the members of obj named in data; members it does not name keep their values.</summary>
		public static void DeserializeClass(Dictionary<string, object> data, object obj)
		{
			if (data == null || obj == null)
				return;

			foreach (MemberInfo member in GetMembers(obj.GetType(), false))
			{
				object value;
				if (!data.TryGetValue(member.Name, out value))
					continue;

				// A reference to a UnityEngine.Object was written as its name, and a name makes none.
				Type memberType = (member is FieldInfo) ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
				if (typeof(UnityEngine.Object).IsAssignableFrom(memberType))
					continue;
				bool writable = (member is FieldInfo) ? !((FieldInfo)member).IsInitOnly : ((PropertyInfo)member).GetSetMethod() != null;
				object current = GetValue(member, obj);
				try
				{
					object converted = ConvertTo(value, memberType, current);
					if (writable)
						SetValue(member, obj, converted);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogWarning("MiniJSON.Converter.DeserializeClass() : " + obj.GetType().Name + "." + member.Name + " not set (" + e.Message + ")");
				}
			}
		}

		/// <summary>
		/// The value converted to the type. Dictionaries, lists and objects are written into
		/// existing (when it is one of the type) instead of a new one.
		/// </summary>
		private static object ConvertTo(object value, Type type, object existing)
		{
			value = Plain(value);
			if (type == typeof(object))
				return value;

			Type underlying = Nullable.GetUnderlyingType(type);
			if (value == null)
				return (type.IsValueType && underlying == null) ? Activator.CreateInstance(type) : null;
			if (underlying != null)
				type = underlying;

			if (existing != null && !type.IsInstanceOfType(existing))
				existing = null;

			Dictionary<string, object> dictionary = value as Dictionary<string, object>;
			if (dictionary != null)
			{
				if (typeof(IDictionary).IsAssignableFrom(type))
					return FillDictionary(dictionary, type, (IDictionary)existing);
				if (type == typeof(string) || type.IsPrimitive || type.IsEnum)
					throw new InvalidCastException("a JSON object can't be a " + type.Name);

				object target = existing ?? Activator.CreateInstance(type, true);
				DeserializeClass(dictionary, target);
				return target;
			}

			List<object> list = value as List<object>;
			if (list != null)
				return FillList(list, type, existing as IList);

			return ConvertScalar(value, type);
		}

		private static IDictionary FillDictionary(Dictionary<string, object> data, Type type, IDictionary target)
		{
			Type keyType = typeof(object);
			Type valueType = typeof(object);
			Type dictionaryType = FindGeneric(type, typeof(IDictionary<,>));
			if (dictionaryType != null)
			{
				keyType = dictionaryType.GetGenericArguments()[0];
				valueType = dictionaryType.GetGenericArguments()[1];
			}

			if (target == null)
				target = (IDictionary)Activator.CreateInstance(type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type, true);

			foreach (KeyValuePair<string, object> entry in data)
			{
				object key = ConvertScalar(entry.Key, keyType);
				object current = target.Contains(key) ? target[key] : null;
				target[key] = ConvertTo(entry.Value, valueType, current);
			}
			return target;
		}

		private static object FillList(List<object> data, Type type, IList existing)
		{
			if (type.IsArray)
			{
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, data.Count);
				for (int i = 0; i < data.Count; i++)
					array.SetValue(ConvertTo(data[i], elementType, null), i);
				return array;
			}

			Type listType = FindGeneric(type, typeof(IList<>));
			Type itemType = (listType != null) ? listType.GetGenericArguments()[0] : typeof(object);
			IList target = existing ?? (IList)Activator.CreateInstance(type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type, true);

			// The elements are replaced; an element already there is filled in place.
			List<object> items = new List<object>(data.Count);
			for (int i = 0; i < data.Count; i++)
				items.Add(ConvertTo(data[i], itemType, i < target.Count ? target[i] : null));
			target.Clear();
			foreach (object item in items)
				target.Add(item);
			return target;
		}

		private static object ConvertScalar(object value, Type type)
		{
			if (type.IsInstanceOfType(value))
				return value;
			if (type.IsEnum)
			{
				if (value is string)
					return Enum.Parse(type, (string)value, true);
				return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (type == typeof(string))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (type == typeof(Guid))
				return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
			if (type == typeof(DateTime) && value is string)
				return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		/// <summary>Json.NET's values made plain: objects to dictionaries, arrays to lists.</summary>
		private static object Plain(object value)
		{
			JToken token = value as JToken;
			if (token == null)
				return value;

			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JProperty property in ((JObject)token).Properties())
						dictionary[property.Name] = Plain(property.Value);
					return dictionary;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken item in (JArray)token)
						list.Add(Plain(item));
					return list;
				default:
					JValue jvalue = token as JValue;
					return (jvalue != null) ? jvalue.Value : token.ToString();
			}
		}
		#endregion

		#region Members
		private static List<MemberInfo> GetMembers(Type type, bool onlyAttribute)
		{
			bool fieldsOnly = typeof(UnityEngine.Object).IsAssignableFrom(type) || type.Assembly == sUnityAssembly;

			// From the type down to its first base class of Unity or of .NET itself; a member
			// hides a base class member of the same name.
			List<List<MemberInfo>> levels = new List<List<MemberInfo>>();
			HashSet<string> names = new HashSet<string>();
			for (Type t = type; t != null && t.Assembly != typeof(object).Assembly && (t == type || t.Assembly != sUnityAssembly); t = t.BaseType)
			{
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				List<MemberInfo> level = new List<MemberInfo>();
				foreach (FieldInfo field in t.GetFields(flags))
				{
					if (field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), true) || field.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
						continue;
					bool marked = field.IsDefined(typeof(NorneFen.JSONDataAttribute), true);
					if (onlyAttribute ? !marked : !(field.IsPublic || marked || field.IsDefined(typeof(UnityEngine.SerializeField), true)))
						continue;
					if (names.Add(field.Name))
						level.Add(field);
				}

				foreach (PropertyInfo property in t.GetProperties(flags))
				{
					if (property.GetIndexParameters().Length > 0 || property.GetGetMethod() == null)
						continue;
					bool marked = property.IsDefined(typeof(NorneFen.JSONDataAttribute), true);
					if (onlyAttribute ? !marked : !(marked || (!fieldsOnly && property.GetSetMethod() != null)))
						continue;
					if (names.Add(property.Name))
						level.Add(property);
				}
				levels.Insert(0, level);
			}

			// Base class members first.
			List<MemberInfo> members = new List<MemberInfo>();
			foreach (List<MemberInfo> level in levels)
				members.AddRange(level);
			return members;
		}

		private static object GetValue(MemberInfo member, object obj)
		{
			FieldInfo field = member as FieldInfo;
			return (field != null) ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);
		}

		private static void SetValue(MemberInfo member, object obj, object value)
		{
			FieldInfo field = member as FieldInfo;
			if (field != null)
				field.SetValue(obj, value);
			else
				((PropertyInfo)member).SetValue(obj, value, null);
		}

		private static bool IsNumber(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
				|| value is long || value is ulong || value is float || value is double;
		}

		/// <summary>The constructed generic interface of that definition the type is or implements, or null.</summary>
		private static Type FindGeneric(Type type, Type definition)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
				return type;
			foreach (Type face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == definition)
					return face;
			}
			return null;
		}
		#endregion
	}
}
