// Stand-in for Unity's UnityEngine.AddComponentMenu: the path under which the editor's Add
// Component menu lists a component. The stand-in has no editor; the path is only kept.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
			componentMenu = menuName;
		}

		public string componentMenu { get; }
	}
}
