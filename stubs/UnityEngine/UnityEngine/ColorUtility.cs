// Stand-in for Unity's UnityEngine.ColorUtility: colours to and from HTML hex strings ("RRGGBB", "#RRGGBBAA", named colours).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class ColorUtility
	{
		/// <summary>The colour names that rich text and HTML strings accept, with their RGBA hex values.</summary>
		static readonly Dictionary<string, string> sNamedColors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "red", "FF0000FF" },
			{ "cyan", "00FFFFFF" },
			{ "blue", "0000FFFF" },
			{ "darkblue", "0000A0FF" },
			{ "lightblue", "ADD8E6FF" },
			{ "purple", "800080FF" },
			{ "yellow", "FFFF00FF" },
			{ "lime", "00FF00FF" },
			{ "fuchsia", "FF00FFFF" },
			{ "white", "FFFFFFFF" },
			{ "silver", "C0C0C0FF" },
			{ "grey", "808080FF" },
			{ "gray", "808080FF" },
			{ "black", "000000FF" },
			{ "orange", "FFA500FF" },
			{ "brown", "A52A2AFF" },
			{ "maroon", "800000FF" },
			{ "green", "008000FF" },
			{ "olive", "808000FF" },
			{ "navy", "000080FF" },
			{ "teal", "008080FF" },
			{ "aqua", "00FFFFFF" },
			{ "magenta", "FF00FFFF" },
		};

		/// <summary>"RRGGBB" in upper-case hex, without '#'.</summary>
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}

		/// <summary>"RRGGBBAA" in upper-case hex, without '#'.</summary>
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		/// <summary>Reads "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name; alpha defaults to opaque.</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(1f, 1f, 1f, 1f);
			if (string.IsNullOrEmpty(htmlString))
			{
				return false;
			}
			string hex;
			if (htmlString[0] == '#')
			{
				hex = htmlString.Substring(1);
				if (hex.Length == 3 || hex.Length == 4)
				{
					// Short form: each digit doubled.
					char[] wide = new char[hex.Length * 2];
					for (int i = 0; i < hex.Length; i++)
					{
						wide[i * 2] = hex[i];
						wide[i * 2 + 1] = hex[i];
					}
					hex = new string(wide);
				}
			}
			else if (!sNamedColors.TryGetValue(htmlString, out hex))
			{
				return false;
			}
			if (hex.Length == 6)
			{
				hex += "FF";
			}
			uint value;
			if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
			return true;
		}
	}
}
