// Stand-in for Unity's UnityEngine.PropertyAttribute: the base of the attributes that change how
// the inspector draws a field (Range, Header, TextArea and the project's own). The stand-in has no
// inspector, so it only marks; it puts no limit on where the derived attributes go.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		protected PropertyAttribute()
		{
		}
	}
}
