/*
 * Uses reflection to map each value of an enum to a public property or field of the same name on a
 * target type, so values can be read and written by enum value or by position. Each constructor
 * runs Setup. Setup builds a list with one entry per enum value, plus dictionaries that hold only
 * the matched entries. The reflected type is TObject unless another Type is passed in.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;
using NorneFen.GDK;

namespace NorneFen.GDK
{
    public class EnumDelegates<TObject, TData, TEnum> where TEnum : struct, IComparable, IConvertible, IFormattable
    {
        /// <summary>
        /// The containers here pass object as TObject and their own class to the second
        /// constructor, so reflection runs on that class while instances are handled as object.
        /// </summary>
        private Type mObjectType = typeof(TObject);
        
        
        /// <summary>
        /// One entry per enum value in Enum.GetValues order, unmatched ones included with hasValue
        /// false, so list positions line up with the enum.
        /// </summary>
        private List<Delegates> mIndexDelegateList = new List<Delegates>(); 
        private Dictionary<int, Delegates> mIndexDelegateDict = new Dictionary<int, Delegates>(); 
        
        /// <summary>
        /// Keyed by ValueToInt of each value; holds only matched entries.
        /// </summary>
        private Dictionary<int, Delegates> mEnumDict = new Dictionary<int, Delegates>(); 
        

        public struct Delegates
        {
            public PropertyInfo propertyInfo;
            public FieldInfo fieldInfo;
            
            /// <summary>
            /// False for an entry with no matching member. Its GetValue and SetValue would use a
            /// null fieldInfo and throw, so check HasValue first.
            /// </summary>
            public bool hasValue;
            
            /// <summary>
            /// A property is used ahead of a field. The boxed result is cast to TData, which throws
            /// InvalidCastException if the member has another type.
            /// </summary>
            public TData GetValue(TObject instance)
            {
                if (propertyInfo != null)
                    return (TData)propertyInfo.GetValue(instance, null);
                else
                    return (TData)fieldInfo.GetValue(instance);
            }

            public void SetValue(TObject instance, TData value)
            {
                if (propertyInfo != null)
                    propertyInfo.SetValue(instance, value, null);
                else
                    fieldInfo.SetValue(instance, value);
            }
        }

        public EnumDelegates()
        {
            Setup();
        }

        public EnumDelegates(Type objectType)
        {
            mObjectType = objectType;

            Setup();
        }


        private void Setup()
        {
            var values = Enum.GetValues(typeof(TEnum));
            for (int a = 0; a < values.Length; a++)
            {
                var enumValue = (TEnum)values.GetValue(a);
                
                var valueName = enumValue.ToString();
                // GetProperty and GetField called with only a name find public members. When both
                // exist, the property wins.
                var propertyInfo = mObjectType.GetProperty(valueName);
                var fieldInfo = mObjectType.GetField(valueName);

                var listDelegates = new Delegates();

                if (propertyInfo != null)
                {
                    listDelegates.propertyInfo = propertyInfo;
                    listDelegates.fieldInfo = null;
                    listDelegates.hasValue = true;
                }
                else if (fieldInfo != null)
                {
                    listDelegates.propertyInfo = null;
                    listDelegates.fieldInfo = fieldInfo;
                    listDelegates.hasValue = true; 
                }
                else
                {
                    // An unmatched value still takes a list slot but stays out of both
                    // dictionaries.
                    mIndexDelegateList.Add(listDelegates);
                    continue;
                }
                
                mIndexDelegateList.Add(listDelegates);
                mIndexDelegateDict.Add(a, listDelegates);
                // Dictionary.Add throws if two matched values give the same int.
                mEnumDict.Add(ValueToInt(enumValue), listDelegates);
            }
        }

        public virtual int ValueToInt(TEnum enumValue)
        {
            // Unboxing to int works only when the enum's underlying type is int; other underlying
            // types throw InvalidCastException unless a subclass overrides this.
            return (int)(object)enumValue;
        }
        
        public bool HasValue(TObject instance, TEnum enumValue)
        {
            // instance is not used; the answer depends only on the reflected type.
            if (mEnumDict.ContainsKey(ValueToInt(enumValue)) == false)
                return false;
            
            return true;
        }
        
        public bool HasValue(TObject instance, int enumIndex)
        {
            // An index at or past the end gives false. A negative index passes this check, and the
            // list indexer then throws.
            if (mIndexDelegateList.Count <= enumIndex)
                return false;
            
            return mIndexDelegateList[enumIndex].hasValue;
        }

        public TData GetValue(TObject instance, TEnum enumValue)
        {
            // An unmatched value is missing from mEnumDict, so the indexer throws
            // KeyNotFoundException.
            return mEnumDict[ValueToInt(enumValue)].GetValue(instance);
        }

        public TData GetValue(TObject instance, int enumIndex)
        {
            return mIndexDelegateList[enumIndex].GetValue(instance);
        }

        public void SetValue(TObject instance, TEnum enumValue, TData value)
        {
            mEnumDict[ValueToInt(enumValue)].SetValue(instance, value);
        }

        public void SetValue(TObject instance, int enumIndex, TData value)
        {
            mIndexDelegateList[enumIndex].SetValue(instance, value);
        }
    }
}
