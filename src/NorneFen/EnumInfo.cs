using System;
using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// The values and names of an enum type with lookups between them; an index is a value's
	/// position in the enum's value order. This base keeps the values as ints, EnumTypeInfo&lt;T&gt;
	/// adds them as T.
	/// </summary>
	public abstract class EnumInfo
	{
		private static Dictionary<Type, EnumInfo> mEnumInfos = new Dictionary<Type, EnumInfo>();

		public readonly Type enumType;
		public readonly Array valueArray;
		public readonly string[] nameArray;
		public readonly string[] indexToName;
		public readonly Dictionary<string, int> nameToIndex = new Dictionary<string, int>();
		public readonly Dictionary<string, int> nameToValue = new Dictionary<string, int>();
		public readonly Dictionary<int, int> indexToValue = new Dictionary<int, int>();

		protected EnumInfo(Type enumType)
		{
			this.enumType = enumType;
			valueArray = Enum.GetValues(enumType);
			// Names come in the same order as the values, one to a value, aliases included.
			nameArray = Enum.GetNames(enumType);

			for (int i = 0; i < valueArray.Length; ++i)
			{
				object value = valueArray.GetValue(i);
				string name = nameArray[i];

				nameToIndex[name] = i;
				nameToValue[name] = Convert.ToInt32(value);
				indexToValue[i] = Convert.ToInt32(value);
			}

			indexToName = nameArray;
		}

		/// <summary>
		/// The shared info of an enum type, made on first use.
		/// </summary>
		public static EnumInfo GetEnumInfo(Type enumType)
		{
			lock (mEnumInfos)
			{
				EnumInfo info;
				if (!mEnumInfos.TryGetValue(enumType, out info))
				{
					info = (EnumInfo)Activator.CreateInstance(typeof(EnumTypeInfo<>).MakeGenericType(enumType));
					mEnumInfos.Add(enumType, info);
				}
				return info;
			}
		}
	}
}
