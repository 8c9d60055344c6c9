// Stand-in for Unity's UnityEngine.SerializeField: marks a non-public field as saved data, so that
// Instantiate copies it and JsonUtility reads it like a public field.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class SerializeField : Attribute
	{
	}
}
