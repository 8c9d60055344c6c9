using System;
using System.Collections.Generic;

namespace NorneFen
{
	/// <summary>
	/// EnumInfo with the values as T.
	/// </summary>
	public class EnumTypeInfo<T> : EnumInfo where T : struct, IComparable, IConvertible, IFormattable
	{
		public new readonly Dictionary<string, T> nameToValue = new Dictionary<string, T>();
		public new readonly Dictionary<int, T> indexToValue = new Dictionary<int, T>();
		public readonly Dictionary<T, string> valueToName = new Dictionary<T, string>();
		public readonly Dictionary<T, int> valueToIndex = new Dictionary<T, int>();

		public EnumTypeInfo()
			: base(typeof(T))
		{
			for (int i = 0; i < valueArray.Length; ++i)
			{
				var value = (T)valueArray.GetValue(i);
				nameToValue[nameArray[i]] = value;
				indexToValue[i] = value;

				// An alias keeps the first index and name of its value.
				if (!valueToIndex.ContainsKey(value))
				{
					valueToIndex.Add(value, i);
					valueToName.Add(value, nameArray[i]);
				}
			}
		}
	}
}
