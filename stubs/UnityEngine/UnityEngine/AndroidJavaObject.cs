// Stand-in for Unity's UnityEngine.AndroidJavaObject: a Java object reached through the Android
// player's JNI. This player has no Java VM, so making one throws, as it does off Android.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			throw NoJavaVM(className);
		}

		internal static Exception NoJavaVM(string className)
		{
			return new PlatformNotSupportedException("AndroidJavaObject " + className + ": there is no Java VM in this player");
		}

		public void Call(string methodName, params object[] args)
		{
			throw NoJavaVM(GetType().Name);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			throw NoJavaVM(GetType().Name);
		}

		public void Dispose()
		{
		}
	}
}
