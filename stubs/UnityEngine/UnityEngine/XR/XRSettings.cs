// Stand-in for Unity's UnityEngine.XR.XRSettings: the virtual-reality device settings. This
// player has no headset: XR is off and the eye textures have no size.
namespace UnityEngine.XR
{
	public static class XRSettings
	{
		public static bool enabled
		{
			get { return false; }
			set { }
		}

		public static int eyeTextureWidth
		{
			get { return 0; }
		}

		public static int eyeTextureHeight
		{
			get { return 0; }
		}
	}
}
