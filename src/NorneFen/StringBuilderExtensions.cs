using System.Collections.Generic;
using System.Text;

namespace NorneFen
{
	/// <summary>
	/// String building helpers.
	/// </summary>
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// The builder's text; the builder is left as it is, so callers clear it before reuse.
		/// </summary>
		public static string ToString_GC(this StringBuilder sb)
		{
			return sb.ToString();
		}

		public static string Concat(params string[] values)
		{
			return string.Concat(values);
		}

		public static string Concat(this IEnumerable<string> values)
		{
			return string.Concat(values);
		}
	}
}
