// Stand-in for Unity's UnityEngine.HeaderAttribute: a caption the inspector draws above a field.
// The stand-in has no inspector; the caption is only kept.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public sealed class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}
}
