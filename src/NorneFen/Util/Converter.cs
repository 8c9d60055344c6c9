using System;
using System.Globalization;

namespace NorneFen.Util
{
	/// <summary>
	/// Converts data values between types: to and from text, between numbers, enums, Guids, dates
	/// and time spans, all with the invariant culture.
	/// </summary>
	public static class Converter
	{
		/// <summary>
		/// Types whose text is their value, and so can be written to and read from text.
		/// </summary>
		public static bool CanBeToString(Type type)
		{
			if (type == null)
				return false;

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				type = underlying;

			return type.IsPrimitive
				|| type.IsEnum
				|| type == typeof(string)
				|| type == typeof(decimal)
				|| type == typeof(DateTime)
				|| type == typeof(TimeSpan)
				|| type == typeof(Guid);
		}

		/// <summary>
		/// Sets result to value as a type; false (result untouched) when it can't be converted. A
		/// null value converts to null for reference and nullable types only.
		/// </summary>
		public static bool Convert(object value, Type type, ref object result)
		{
			if (type == null)
				return false;

			if (value == null)
			{
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
					return false;

				result = null;
				return true;
			}

			Type valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
			{
				result = value;
				return true;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				return Convert(value, underlying, ref result);

			try
			{
				if (type == typeof(string))
				{
					var formattable = value as IFormattable;
					if (value is DateTime)
						result = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
					else if (formattable != null)
						result = formattable.ToString(null, CultureInfo.InvariantCulture);
					else
						result = value.ToString();
					return true;
				}

				string text = value as string;

				if (type.IsEnum)
				{
					if (text != null)
					{
						object parsed = Enum.Parse(type, text.Trim(), true);
						result = parsed;
						return true;
					}

					if (valueType.IsEnum || valueType.IsPrimitive)
					{
						result = Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
						return true;
					}

					return false;
				}

				if (type == typeof(Guid))
				{
					Guid guid;
					if (text != null && Guid.TryParse(text, out guid))
					{
						result = guid;
						return true;
					}
					return false;
				}

				if (type == typeof(DateTime))
				{
					if (text != null)
					{
						result = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
						return true;
					}
					if (value is long)
					{
						result = new DateTime((long)value);
						return true;
					}
					return false;
				}

				if (type == typeof(TimeSpan))
				{
					if (text != null)
					{
						result = TimeSpan.Parse(text, CultureInfo.InvariantCulture);
						return true;
					}
					if (value is long)
					{
						result = new TimeSpan((long)value);
						return true;
					}
					return false;
				}

				if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
				{
					// An enum value goes through its number.
					object source = valueType.IsEnum ? System.Convert.ChangeType(value, Enum.GetUnderlyingType(valueType), CultureInfo.InvariantCulture) : value;
					result = System.Convert.ChangeType(source, type, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (FormatException)
			{
			}
			catch (InvalidCastException)
			{
			}
			catch (OverflowException)
			{
			}
			catch (ArgumentException)
			{
			}

			return false;
		}
	}
}
