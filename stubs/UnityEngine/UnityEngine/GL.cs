// Stand-in for Unity's UnityEngine.GL: immediate-mode drawing. The calls draw nothing; the
// projection matrix is handed back as the graphics API would take it.
namespace UnityEngine
{
	public static class GL
	{
		public const int QUADS = 7;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		/// <summary>The player's graphics API takes Unity's projection matrices as they are.</summary>
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture)
		{
			return proj;
		}
	}
}
