/*
 * Stores one TData object per value of an enum TEnum, reading and writing slots by enum value or
 * by position through a delegates set that subclasses provide, and exposes untyped index access
 * for code that only knows the base interface. An extension helper turns an enum name into its
 * value through the container's name-to-index map.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
	public abstract class ObjectContainerEnum_M<TData, TEnum> : ObjectContainerEnumBase_M<TData>, IObjectContainerEnum<TData, TEnum> where TEnum : struct, IComparable, IConvertible, IFormattable
	{
		public override Type enumType { get { return typeof(TEnum); } }
		public override Array enumValues { get { return enumInfo.valueArray; } }
		public override string[] enumNames { get { return enumInfo.nameArray; } }
		public override Dictionary<string, int> enumNameIndexes { get { return enumInfo.nameToIndex; } }

		/// <summary>
		/// Static in a generic class, so one instance is shared by every container with the same
		/// TData and TEnum pair.
		/// </summary>
		public static EnumTypeInfo<TEnum> enumInfo = new EnumTypeInfo<TEnum>();

		public abstract EnumDelegates<object, TData, TEnum> delegates { get; }

		// IObjectContainerEnum<TData, TEnum>
		public bool HasObject(TEnum enumValue) { return this.delegates.HasValue(this, enumValue); }
		public bool HasObject(int enumIndex) { return this.delegates.HasValue(this, enumIndex); }
		public TData GetObject(TEnum enumValue) { return this.delegates.GetValue(this, enumValue); }
		public TData GetObject(int enumIndex) { return this.delegates.GetValue(this, enumIndex); }
		public void SetObject(TEnum enumValue, TData value) { this.delegates.SetValue(this, enumValue, value); }
		public void SetObject(int enumIndex, TData value) { this.delegates.SetValue(this, enumIndex, value); }

		/// <summary>
		/// Writes default(TData) into every position, e.g. null for reference types and 0 for
		/// numbers.
		/// </summary>
		public override void Reset()
		{
			for (int i = 0; i < this.enumValues.Length; ++i)
				this.SetObject(i, default(TData));
		}
		public override object GetObjectByIndex(int index)
		{
			return this.GetObject(index);
		}
		public override void SetObjectByIndex(int index, object obj)
		{
			// The cast throws when obj is not a TData.
			this.SetObject(index, (TData) obj);
		}
	}

	public static class ObjectContainerExtension
	{
		/// <summary>
		/// Any failure, such as an unknown name throwing from the dictionary lookup, returns false
		/// and sets enumValue to the enum's first value.
		/// </summary>
		public static bool TryParseEnum(this IObjectContainerBase container, string enumName, out Enum enumValue)
		{
			try
			{
				enumValue = (Enum) container.enumValues.GetValue(container.enumNameIndexes[enumName]);
				return true;
			}
			catch (Exception)
			{
				enumValue = (Enum) container.enumValues.GetValue(0);
				return false;
			}
		}
	}
}
