// Stand-in for Unity's UnityEngine.RenderTexture: a render target of a size, depth and format,
// with the active target and the pool of temporary ones. Nothing is rendered into it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> sFreeTemporaries = new List<RenderTexture>();

		readonly int mDepth;
		readonly RenderTextureFormat mFormat;
		readonly RenderTextureReadWrite mReadWrite;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			mWidth = width;
			mHeight = height;
			mDepth = depth;
			mFormat = format;
			mReadWrite = readWrite;
			UnityPlayer.Register(this);
		}

		/// <summary>The target that rendering and Texture2D.ReadPixels use; null for the screen.</summary>
		public static RenderTexture active { get; set; }

		public int depth
		{
			get { return mDepth; }
		}

		public RenderTextureFormat format
		{
			get { return mFormat; }
		}

		/// <summary>True when colours are converted to sRGB on write; the player renders in gamma space, so Default is not.</summary>
		public bool sRGB
		{
			get { return mReadWrite == RenderTextureReadWrite.sRGB; }
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
		}

		/// <summary>A released temporary of the same description is reused, else a new one is made.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			for (int i = 0; i < sFreeTemporaries.Count; i++)
			{
				RenderTexture rt = sFreeTemporaries[i];
				if (rt && rt.mWidth == width && rt.mHeight == height && rt.mDepth == depthBuffer && rt.mFormat == format && rt.mReadWrite == readWrite)
				{
					sFreeTemporaries.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format, readWrite);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp && !sFreeTemporaries.Contains(temp))
				sFreeTemporaries.Add(temp);
		}
	}
}
