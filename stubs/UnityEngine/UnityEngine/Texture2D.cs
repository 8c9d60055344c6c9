// Stand-in for Unity's UnityEngine.Texture2D: an image of a size and format. Its pixels are kept
// in memory once they are set or read (all clear until then); Apply uploads nothing, and
// ReadPixels copies nothing, as no frame is ever rendered.
using System;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		readonly TextureFormat mFormat;
		readonly int mMipmapCount;
		Color[] mPixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			mWidth = width;
			mHeight = height;
			mFormat = textureFormat;
			mMipmapCount = mipChain ? MipCount(width, height) : 1;
			UnityPlayer.Register(this);
		}

		static int MipCount(int width, int height)
		{
			int count = 1;
			for (int size = Math.Max(width, height); size > 1; size >>= 1)
				count++;
			return count;
		}

		public TextureFormat format
		{
			get { return mFormat; }
		}

		public int mipmapCount
		{
			get { return mMipmapCount; }
		}

		Color[] pixels
		{
			get
			{
				if (mPixels == null)
					mPixels = new Color[Math.Max(0, mWidth) * Math.Max(0, mHeight)];
				return mPixels;
			}
		}

		/// <summary>Coordinates outside the texture wrap around, as Unity's default repeat mode does.</summary>
		int Index(int x, int y)
		{
			x = ((x % mWidth) + mWidth) % mWidth;
			y = ((y % mHeight) + mHeight) % mHeight;
			return y * mWidth + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (mWidth <= 0 || mHeight <= 0)
				return Color.clear;
			return pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (mWidth <= 0 || mHeight <= 0)
				return;
			pixels[Index(x, y)] = color;
		}

		/// <summary>A copy of all pixels, row by row from the bottom left.</summary>
		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null)
				throw new ArgumentNullException("colors");
			if (colors.Length != pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, mPixels, colors.Length);
		}

		/// <summary>Would upload the pixels to the GPU; they stay here.</summary>
		public void Apply()
		{
		}

		/// <summary>Would copy from RenderTexture.active; nothing is ever rendered, so the pixels stay.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}
	}
}
