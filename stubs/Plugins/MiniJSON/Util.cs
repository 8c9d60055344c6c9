// Stand-in for the MiniJSON extension's MiniJSON.Util: reads one named value out of a JSON
// object (as Json.Deserialize or Json.NET give it) into a typed variable.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MiniJSON
{
	public static class Util
	{
		/// <summary>
		/// Sets value to the whole number under key (a number, or a string of one) and returns
		/// true; returns false and leaves value as it is when the key is missing or the value is
		/// not a whole number that fits an int.
		/// </summary>
		public static bool ParseInt(Dictionary<string, object> data, string key, ref int value)
		{
			object raw;
			if (data == null || key == null || !data.TryGetValue(key, out raw) || raw == null)
				return false;

			try
			{
				if (raw is string)
				{
					int parsed;
					if (!int.TryParse((string)raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed))
						return false;
					value = parsed;
					return true;
				}

				if (raw is bool || !(raw is IConvertible))
					return false;

				double number = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
				if (number != Math.Floor(number) || number < int.MinValue || number > int.MaxValue)
					return false;
				value = (int)number;
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (InvalidCastException)
			{
				return false;
			}
		}

		/// <summary>
		/// Sets value to the string under key and returns true (null stays null, a number or bool
		/// becomes its text); returns false and leaves value as it is when the key is missing.
		/// </summary>
		public static bool ParseString(Dictionary<string, object> data, string key, ref string value)
		{
			object raw;
			if (data == null || key == null || !data.TryGetValue(key, out raw))
				return false;

			value = (raw == null) ? null : Convert.ToString(raw, CultureInfo.InvariantCulture);
			return true;
		}
	}
}
