// Stand-in for Unity's UnityEngine.ExecuteInEditMode: lets a component's messages run in the
// editor outside play mode. The stand-in has no editor and always plays, so it only marks.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
