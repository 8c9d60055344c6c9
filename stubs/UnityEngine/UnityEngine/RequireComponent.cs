// Stand-in for Unity's UnityEngine.RequireComponent: names a component that must be on the same
// GameObject as the component that carries this attribute.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent)
		{
			this.requiredComponent = requiredComponent;
		}

		public Type requiredComponent { get; }
	}
}
