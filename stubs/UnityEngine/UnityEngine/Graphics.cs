// Stand-in for Unity's UnityEngine.Graphics: the drawing calls. A blit makes its destination the
// active render target, as Unity does, and draws nothing.
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
			RenderTexture.active = dest;
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			RenderTexture.active = dest;
		}
	}
}
