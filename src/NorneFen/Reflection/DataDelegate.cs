using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace NorneFen.Reflection
{
	/// <summary>
	/// Reads a data member by a dotted path of field and property names (e.g. "stats.hp") from
	/// objects of one type, the path resolved once by Setup.
	/// </summary>
	public class DataDelegate
	{
		private const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// One step of the path: the member read and the type it gives.
		/// </summary>
		public class Item
		{
			public string name;
			public FieldInfo fieldInfo;
			public PropertyInfo propertyInfo;
			public Type dataType;

			/// <summary>
			/// The element type when dataType is an array or a list, else null.
			/// </summary>
			public Type elementType;

			public object GetValue(object container)
			{
				if (container == null)
					return null;
				if (propertyInfo != null)
					return propertyInfo.GetValue(container, null);
				if (fieldInfo != null)
					return fieldInfo.GetValue(container);
				// The root step reads the container itself.
				return container;
			}
		}

		/// <summary>
		/// The steps of the path, after a root step for the container type itself.
		/// </summary>
		public List<Item> items = new List<Item>();

		/// <summary>
		/// The last step; the root step (the container itself) for an empty path.
		/// </summary>
		public Item lastItem
		{
			get { return items.Count > 0 ? items[items.Count - 1] : null; }
		}

		/// <summary>
		/// Resolves dataName on type; false (and logged) when a name is not a field or property.
		/// </summary>
		public bool Setup(Type type, string dataName)
		{
			items.Clear();

			if (type == null)
				return false;

			items.Add(NewItem(string.Empty, null, null, type));
			if (string.IsNullOrEmpty(dataName))
				return true;

			Type current = type;
			string[] names = dataName.Split('.');
			for (int i = 0; i < names.Length; ++i)
			{
				FieldInfo field;
				PropertyInfo property;
				if (!FindMember(current, names[i], out field, out property))
				{
					LogMon.LogError("DataDelegate.Setup() error : can't find data (" + names[i] + ") of path (" + dataName + ") in type (" + current + ") !!!");
					items.Clear();
					return false;
				}

				current = field != null ? field.FieldType : property.PropertyType;
				items.Add(NewItem(names[i], field, property, current));
			}

			return true;
		}

		/// <summary>
		/// The value at the path, or null when the container or a step on the way is null.
		/// </summary>
		public object GetValue(object container)
		{
			object value = container;
			for (int i = 0; i < items.Count && value != null; ++i)
				value = items[i].GetValue(value);

			return value;
		}

		private static Item NewItem(string name, FieldInfo field, PropertyInfo property, Type dataType)
		{
			var item = new Item();
			item.name = name;
			item.fieldInfo = field;
			item.propertyInfo = property;
			item.dataType = dataType;
			item.elementType = GetElementType(dataType);
			return item;
		}

		private static Type GetElementType(Type type)
		{
			if (type.IsArray)
				return type.GetElementType();

			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
				return type.GetGenericArguments()[0];

			foreach (Type i in type.GetInterfaces())
			{
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
					return i.GetGenericArguments()[0];
			}

			if (typeof(IList).IsAssignableFrom(type))
				return typeof(object);

			return null;
		}

		private static bool FindMember(Type type, string name, out FieldInfo field, out PropertyInfo property)
		{
			field = null;
			property = null;
			for (Type t = type; t != null; t = t.BaseType)
			{
				field = t.GetField(name, kFlags | BindingFlags.DeclaredOnly);
				if (field != null)
					return true;

				property = t.GetProperty(name, kFlags | BindingFlags.DeclaredOnly);
				if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
					return true;
				property = null;
			}

			// Interfaces declare their properties on themselves only.
			if (type.IsInterface)
			{
				foreach (Type i in type.GetInterfaces())
				{
					property = i.GetProperty(name);
					if (property != null)
						return true;
				}
			}

			return false;
		}
	}
}
