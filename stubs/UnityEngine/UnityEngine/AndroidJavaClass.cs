// Stand-in for Unity's UnityEngine.AndroidJavaClass: a Java class reached through the Android
// player's JNI. This player has no Java VM, so making one throws, as it does off Android.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
