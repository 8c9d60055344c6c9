// Stand-in for Unity's UnityEngine.Serialization.FormerlySerializedAsAttribute: the old name of a
// renamed saved field, so that data saved under that name still loads into it. Nothing in src/
// puts it on a field, but six files have `using UnityEngine.Serialization;`, which needs the
// namespace to hold a type; this is that namespace's type.
using System;

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : Attribute
	{
		public FormerlySerializedAsAttribute(string oldName)
		{
			this.oldName = oldName;
		}

		public string oldName { get; }
	}
}
