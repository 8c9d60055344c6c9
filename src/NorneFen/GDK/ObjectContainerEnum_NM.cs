/*
 * Serializable container that stores one TData per enum value in same-named members of its
 * subclass. Every read and write goes through the subclass's EnumDelegates with this as the
 * instance, so that EnumDelegates must reflect on the concrete subclass. Enum names, values and
 * name indexes come from a static EnumTypeInfo shared by every container with the same TData and
 * TEnum.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    [Serializable]
    public abstract class ObjectContainerEnum_NM<TData, TEnum> : IObjectContainerEnum<TData, TEnum>
        where TEnum : struct, IComparable, IConvertible, IFormattable
    {
        public Type enumType => typeof(TEnum);
        public Array enumValues => enumInfo.valueArray;
        public string[] enumNames => enumInfo.nameArray;
        public Dictionary<string, int> enumNameIndexes => enumInfo.nameToIndex;
        public virtual Type objectType => typeof(TData);

        /// <summary>
        /// The test containers return a static instance built with their own type, so members are
        /// found on the concrete class.
        /// </summary>
        public abstract EnumDelegates<object, TData, TEnum> delegates { get; }

        public virtual TData NewObject()
        {
            return default;
        }
        
        
        public bool HasObject(TEnum enumValue)
        {
            return delegates.HasValue(this, enumValue);
        }
        
        public bool HasObject(int enumIndex)
        {
            return delegates.HasValue(this, enumIndex);
        }

        public TData GetObject(TEnum enumValue)
        {
            return delegates.GetValue(this, enumValue);
        }

        public TData GetObject(int enumIndex)
        {
            return delegates.GetValue(this, enumIndex);
        }

        public void SetObject(TEnum enumValue, TData value)
        {
            delegates.SetValue(this, enumValue, value);
        }

        public void SetObject(int enumIndex, TData value)
        {
            delegates.SetValue(this, enumIndex, value);
        }

        public virtual void Reset()
        {
            // Writes default(TData) at every index. An index whose enum value has no matching
            // member throws inside EnumDelegates.
            for (int a = 0; a < enumValues.Length; a++)
            {
                SetObject(a, default(TData));
            }
        }

        public object GetObjectByIndex(int index)
        {
            return GetObject(index);
        }

        public void SetObjectByIndex(int index, object obj)
        {
            // The cast throws if obj is not a TData. For a value-type TData, a null obj throws as
            // well.
            SetObject(index, (TData)obj);
        }

        /// <summary>
        /// A static field on a generic type, so one instance exists for each TData and TEnum pair.
        /// </summary>
        public static EnumTypeInfo<TEnum> enumInfo = new EnumTypeInfo<TEnum>();
    }
}
