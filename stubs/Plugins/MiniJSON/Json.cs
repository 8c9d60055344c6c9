// Stand-in for MiniJSON's MiniJSON.Json: JSON text to and from plain objects. Deserialize gives
// Dictionary<string, object> for objects, List<object> for arrays, string, long for whole
// numbers, double for the others, bool and null; Serialize writes those back, and also any
// IDictionary, IEnumerable, number type, char, enum (as its number) and Json.NET's JToken; any
// other value is written as the string of its ToString.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>The value of the JSON text, or null when the text is not valid JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;

			Parser parser = new Parser(json);
			try
			{
				object value = parser.ParseValue();
				parser.SkipWhiteSpace();
				// Text left after the value gives null here, while MiniJSON's own parser stops
				// after the first value and ignores the rest.
				return parser.atEnd ? value : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			WriteValue(sb, obj);
			return sb.ToString();
		}

		#region Writing
		private static void WriteValue(StringBuilder sb, object value)
		{
			if (value == null)
			{
				sb.Append("null");
			}
			else if (value is string)
			{
				WriteString(sb, (string)value);
			}
			else if (value is bool)
			{
				sb.Append((bool)value ? "true" : "false");
			}
			else if (value is char)
			{
				WriteString(sb, value.ToString());
			}
			else if (value is Enum)
			{
				// An enum is written as its number here, while MiniJSON writes it as the string of
				// its ToString, that is, its name.
				sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
			}
			else if (value is float)
			{
				WriteNumber(sb, (float)value);
			}
			else if (value is double)
			{
				WriteNumber(sb, (double)value);
			}
			else if (value is decimal)
			{
				sb.Append(((decimal)value).ToString(CultureInfo.InvariantCulture));
			}
			else if (value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
			{
				sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			}
			else if (value is JToken)
			{
				// A value read by Json.NET is written as Json.NET writes it.
				sb.Append(((JToken)value).ToString(Newtonsoft.Json.Formatting.None));
			}
			else if (value is IDictionary)
			{
				WriteObject(sb, (IDictionary)value);
			}
			else if (value is IEnumerable)
			{
				// MiniJSON writes only an IList as an array; this stub writes any IEnumerable that
				// way, so a set becomes an array rather than its ToString text.
				WriteArray(sb, (IEnumerable)value);
			}
			else
			{
				WriteString(sb, value.ToString());
			}
		}

		/// <summary>
		/// MiniJSON writes NaN and infinity as their ToString text, which is not JSON; this stub
		/// writes null.
		/// </summary>
		private static void WriteNumber(StringBuilder sb, double number)
		{
			// JSON has no NaN or infinity.
			if (double.IsNaN(number) || double.IsInfinity(number))
				sb.Append("null");
			else
				sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
		}

		private static void WriteNumber(StringBuilder sb, float number)
		{
			if (float.IsNaN(number) || float.IsInfinity(number))
				sb.Append("null");
			else
				sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
		}

		private static void WriteObject(StringBuilder sb, IDictionary dictionary)
		{
			sb.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in dictionary)
			{
				if (!first)
					sb.Append(',');
				first = false;

				WriteString(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				sb.Append(':');
				WriteValue(sb, entry.Value);
			}
			sb.Append('}');
		}

		private static void WriteArray(StringBuilder sb, IEnumerable array)
		{
			sb.Append('[');
			bool first = true;
			foreach (object item in array)
			{
				if (!first)
					sb.Append(',');
				first = false;

				WriteValue(sb, item);
			}
			sb.Append(']');
		}

		private static void WriteString(StringBuilder sb, string text)
		{
			sb.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
		#endregion

		#region Parsing
		/// <summary>Reads one JSON value from the text; throws FormatException where the text is not JSON.</summary>
		private class Parser
		{
			private readonly string mJson;
			private int mIndex;

			public Parser(string json)
			{
				mJson = json;
			}

			public bool atEnd
			{
				get { return mIndex >= mJson.Length; }
			}

			public void SkipWhiteSpace()
			{
				while (mIndex < mJson.Length && char.IsWhiteSpace(mJson[mIndex]))
					mIndex++;
			}

			public object ParseValue()
			{
				SkipWhiteSpace();
				if (atEnd)
					throw Error("a value");

				char c = mJson[mIndex];
				switch (c)
				{
					case '{': return ParseObject();
					case '[': return ParseArray();
					case '"': return ParseString();
					case 't': ReadWord("true"); return true;
					case 'f': ReadWord("false"); return false;
					case 'n': ReadWord("null"); return null;
				}
				if (c == '-' || (c >= '0' && c <= '9'))
					return ParseNumber();
				throw Error("a value");
			}

			private Dictionary<string, object> ParseObject()
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				mIndex++;
				SkipWhiteSpace();
				if (Peek() == '}')
				{
					mIndex++;
					return dictionary;
				}

				while (true)
				{
					SkipWhiteSpace();
					if (Peek() != '"')
						throw Error("a name");
					string name = ParseString();

					SkipWhiteSpace();
					if (Peek() != ':')
						throw Error("':'");
					mIndex++;

					// A repeated name keeps the last value.
					dictionary[name] = ParseValue();

					SkipWhiteSpace();
					char c = Peek();
					mIndex++;
					if (c == '}')
						return dictionary;
					if (c != ',')
						throw Error("',' or '}'");
				}
			}

			private List<object> ParseArray()
			{
				List<object> list = new List<object>();
				mIndex++;
				SkipWhiteSpace();
				if (Peek() == ']')
				{
					mIndex++;
					return list;
				}

				while (true)
				{
					list.Add(ParseValue());

					SkipWhiteSpace();
					char c = Peek();
					mIndex++;
					if (c == ']')
						return list;
					if (c != ',')
						throw Error("',' or ']'");
				}
			}

			private string ParseString()
			{
				StringBuilder sb = new StringBuilder();
				mIndex++;
				while (true)
				{
					if (atEnd)
						throw Error("'\"'");

					char c = mJson[mIndex++];
					if (c == '"')
						return sb.ToString();
					if (c != '\\')
					{
						sb.Append(c);
						continue;
					}

					if (atEnd)
						throw Error("an escape");
					char e = mJson[mIndex++];
					switch (e)
					{
						case '"': sb.Append('"'); break;
						case '\\': sb.Append('\\'); break;
						case '/': sb.Append('/'); break;
						case 'b': sb.Append('\b'); break;
						case 'f': sb.Append('\f'); break;
						case 'n': sb.Append('\n'); break;
						case 'r': sb.Append('\r'); break;
						case 't': sb.Append('\t'); break;
						case 'u':
							int code;
							if (mIndex + 4 > mJson.Length || !int.TryParse(mJson.Substring(mIndex, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
								throw Error("four hex digits");
							sb.Append((char)code);
							mIndex += 4;
							break;
						default:
							throw Error("an escape");
					}
				}
			}

			private object ParseNumber()
			{
				int start = mIndex;
				bool whole = true;
				while (mIndex < mJson.Length)
				{
					char c = mJson[mIndex];
					// Here an exponent makes a double and a whole number too large for long falls
					// back to double; MiniJSON checks only for '.' and gives 0 when its long parse
					// fails.
					if (c == '.' || c == 'e' || c == 'E')
						whole = false;
					else if (!(c == '-' || c == '+' || (c >= '0' && c <= '9')))
						break;
					mIndex++;
				}

				string text = mJson.Substring(start, mIndex - start);
				long integer;
				if (whole && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out integer))
					return integer;

				double number;
				if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					return number;
				throw Error("a number");
			}

			private void ReadWord(string word)
			{
				if (string.CompareOrdinal(mJson, mIndex, word, 0, word.Length) != 0)
					throw Error("'" + word + "'");
				mIndex += word.Length;
			}

			private char Peek()
			{
				return atEnd ? '\0' : mJson[mIndex];
			}

			private FormatException Error(string expected)
			{
				return new FormatException("JSON: " + expected + " expected at " + mIndex);
			}
		}
		#endregion
	}
}
