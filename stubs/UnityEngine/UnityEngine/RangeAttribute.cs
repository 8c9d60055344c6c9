// Stand-in for Unity's UnityEngine.RangeAttribute: the inspector's slider limits for a number
// field. The stand-in has no inspector; the limits are only kept, they do not clamp the field.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}
}
