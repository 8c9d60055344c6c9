// Stand-in for Unity's UnityEngine.ScriptableObject: a data object outside any scene; it gets
// Awake and OnEnable when created.
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
			UnityPlayer.Register(this);
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject obj = (ScriptableObject)Activator.CreateInstance(type, true);
			obj.name = string.Empty;
			UnityPlayer.SendMessageTo(obj, "Awake", null);
			UnityPlayer.SendMessageTo(obj, "OnEnable", null);
			return obj;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
