// Stand-in for Unity's UnityEngine.HideInInspector: keeps a saved field out of the inspector. The
// field is still saved; the stand-in has no inspector, so it only marks.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class HideInInspector : Attribute
	{
	}
}
