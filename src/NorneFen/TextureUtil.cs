/*
 * Static helpers for Unity textures: fill a texture with one colour, copy textures, resample raw
 * pixel buffers, and convert single pixels between packed bytes and Color values. Copies run on
 * the GPU: the source is blitted into a render texture, and for a Texture2D target it is read back
 * with ReadPixels while that render texture is active. Two format tables, bytes per pixel and
 * TextureFormat to RenderTextureFormat, feed the copy, comparison and byte-conversion methods.
 * Most lookups throw on a format they don't list, while ConvertTextureFormat and the out-parameter
 * mapping report it instead. A lookup texture of bicubic weights can also be built from the
 * Mitchell-Netravali kernel.
 */
using UnityEngine;
using System;

namespace NorneFen
{
    public class TextureUtil
    {
        /// <summary>
        /// One-element scratch buffer that GetBytes stores a float in, so Buffer can read that
        /// float's four raw bytes.
        /// </summary>
        private static float[] mFloatArray = new float[1];
        private static byte[] mByte4Array = new byte[4];

        public const int THREAD_NUM = 16;


        /// <summary>
        /// 使用固定颜色填充纹理
        /// </summary>
        /// <param name="texture"></param>
        /// <param name="color"></param>
        public static void FillTexture(Texture2D texture, Color color)
        {
            // GetPixels with no arguments reads the whole top mip level, so the array has width
            // times height entries and every pixel gets overwritten; the texture must be
            // CPU-readable.
            Color[] colors = texture.GetPixels();
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }
            texture.SetPixels(colors);
            // Apply uploads the edited pixels to the GPU; without it only the CPU-side copy
            // changes.
            texture.Apply();
        }



        #region LoadImage

        public static bool LoadImage(string filePath, out byte[] bytes, out int width, out int height)
        {
            bytes = null;
            width = 0;
            height = 0;
            return false;
        }


        public static bool LoadImage(byte[] source, out byte[] bytes, out int width, out int height)
        {
            bytes = null;
            width = 0;
            height = 0;
            return false;
        }

        /// <summary>
        /// Resamples a loaded image to width by height with nearest-neighbour sampling and returns
        /// the result as a packed byte array of bpp bytes per pixel.
        /// </summary>
        public static bool LoadImage(string filePath, int width, int height, ref int bpp, out byte[] bytes)
        {
            byte[] source;
            int sourceWidth;
            int sourceHeight;
            if (!LoadImage(filePath, out source, out sourceWidth, out sourceHeight))
            {
                bytes = source;
                return false;
            }

            // Bytes per pixel come from the buffer size, e.g. 8192 bytes for a 64x32 image gives
            // 4.
            int sourceBpp = source.Length / (sourceWidth * sourceHeight);
            // A bpp of 0 means keep the source layout, and the chosen value is written back to the
            // caller through ref.
            if (bpp == 0)
                bpp = sourceBpp;

            bytes = new byte[bpp * width * height];
            if (width == sourceWidth && height == sourceHeight && bpp == sourceBpp)
            {
                // When size and layout already match, the source array itself is returned and no
                // resampling is done.
                bytes = source;
                return true;
            }

            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    // Rows are stored one after another, so in a 100-wide RGBA target the pixel at
                    // row 10, column 30 starts at byte (10*100+30)*4 = 4120.
                    int tIndex = (h * width + w) * bpp;
                    // Nearest-neighbour sampling maps each target pixel proportionally onto the
                    // source, for both shrinking and enlarging.
                    int sIndex = ((h * sourceHeight / height) * sourceWidth + (w * sourceWidth / width)) * sourceBpp;
                    // Only as many channels as both layouts share are copied: going from 3 to 4
                    // bytes per pixel leaves the fourth byte 0, and going from 4 to 3 drops the
                    // fourth source byte.
                    for (int i = 0; i < bpp && i < sourceBpp; i++)
                    {
                        bytes[tIndex + i] = source[sIndex + i];
                    }
                }
            }

            return true;
        }

        public static bool LoadImage(string filePath, int width, int height, out Color32[] colors)
        {
            byte[] source;
            int sourceWidth;
            int sourceHeight;
            if (!LoadImage(filePath, out source, out sourceWidth, out sourceHeight))
            {
                colors = null;
                return false;
            }

            // Derived the same way as in the byte overload, and it picks how many channels are
            // read below.
            int sourceBpp = source.Length / (sourceWidth * sourceHeight);

            colors = new Color32[width * height];
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    int tIndex = h * width + w;
                    // Same nearest-neighbour sampling as the byte overload; channels the source lacks
                    // keep the Color32 default of 0, so a 3-byte source yields alpha 0.
                    int sIndex = ((h * sourceHeight / height) * sourceWidth + (w * sourceWidth / width)) * sourceBpp;
                    colors[tIndex].r = source[sIndex];
                    if (sourceBpp >= 2) colors[tIndex].g = source[sIndex + 1];
                    if (sourceBpp >= 3) colors[tIndex].b = source[sIndex + 2];
                    if (sourceBpp >= 4) colors[tIndex].a = source[sIndex + 3];
                }
            }

            return true;
        }

        #endregion


        /// <summary>
        /// 复制纹理
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Texture CopyTexture(Texture source)
        {
            // A Texture2D is copied into a new texture of the same size and format through the GPU
            // path of the overload below.
            if (source is Texture2D)
            {
                Texture2D _source2D = source as Texture2D;
                // The copy gets mipmaps only when the source has more than one mip level.
                Texture2D target = new Texture2D(source.width, source.height, _source2D.format, _source2D.mipmapCount > 1);
                CopyTexture(_source2D, target, _source2D.format, true);
                return target;
            }
            else if (source is RenderTexture)
            {
                // A RenderTexture is duplicated with the same depth buffer, format and colour
                // space, then filled by a blit.
                RenderTexture _source2D = source as RenderTexture;
                RenderTexture target = new RenderTexture(source.width, source.height, _source2D.depth, _source2D.format, _source2D.sRGB ? RenderTextureReadWrite.sRGB : RenderTextureReadWrite.Linear);
                Graphics.Blit(_source2D, target);
                // The blit leaves its target as the active render target, so it is cleared here
                // and later rendering or ReadPixels calls don't pick it up.
                RenderTexture.active = null;
                return target;
            }
            else
                LogMon.LogError("TextureUtil.CopyTexture() error : Not support texture type (" + source.GetType().Name + ") yet !!!", null);
            return null;

        }

        /// <summary>
        /// 复制一个纹理
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void CopyTexture(Texture2D source, Texture2D target, TextureFormat textureFormat, bool linearSpace)
        {
            // The temporary render texture has the target's size and a format mapped from
            // textureFormat; a format the mapping doesn't list throws here, before anything is
            // allocated.
            RenderTexture _renderTexture = RenderTexture.GetTemporary(target.width, target.height, 0, TextureFormatRenderTextureFormat(textureFormat), linearSpace ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
            // Blit scales the source to the temporary texture's size, so source and target may
            // differ in size.
            Graphics.Blit(source, _renderTexture);
            // ReadPixels reads from the active render texture, so it must be set before the read.
            RenderTexture.active = _renderTexture;
            target.ReadPixels(new Rect(0, 0, target.width, target.height), 0, 0);
            target.Apply();
            // The active target is cleared before the temporary texture is released, so nothing
            // refers to it once it goes back to the pool.
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(_renderTexture);
        }

        /// <summary>
        /// Returns the bytes one pixel takes in the given format, e.g. 4 for RGBA32 and 16 for
        /// RGBAFloat; formats not listed throw.
        /// </summary>
        public static int GetTextureFormatBytes(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.BGRA32:
                case TextureFormat.RGHalf:
                case TextureFormat.RFloat:
                    return 4;
                case TextureFormat.RGBAHalf:
                case TextureFormat.RGFloat:
                    return 8;
                case TextureFormat.ARGB4444:
                case TextureFormat.RGBA4444:
                case TextureFormat.RGB565:
                case TextureFormat.R16:
                case TextureFormat.RHalf:
                    return 2;
                case TextureFormat.Alpha8:
                    return 1;
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.RGBAFloat:
                    return 16;
                default:
                    throw new Exception("TextureUtil.GetTextureFormatBytes() exception : not support TextureFormat (" + format + ")");
            }
        }

        /// <summary>
        /// Like the mapping below, but it returns defaultFormat for an unmapped format instead of
        /// throwing.
        /// </summary>
        public static RenderTextureFormat ConvertTextureFormat(TextureFormat format, RenderTextureFormat defaultFormat)
        {
            RenderTextureFormat outFormat;
            if (!TextureFormatRenderTextureFormat(format, out outFormat))
                return defaultFormat;
            else
                return outFormat;
        }

        public static bool IsSameTexture(Texture2D texture, RenderTexture renderTexture)
        {
            // Unity's bool conversion of objects is false for both null and destroyed textures.
            if (!texture || !renderTexture)
                return false;

            // The formats are compared after mapping the texture format, so an RGBA32 texture
            // matches an ARGB32 render texture; an unmapped texture format throws here instead of
            // returning false.
            return (renderTexture.width == texture.width && renderTexture.height == texture.height && renderTexture.format == TextureFormatRenderTextureFormat(texture.format));
        }

        public static bool IsSameTexture(Texture2D texture1, Texture2D texture2)
        {
            if (!texture1 || !texture2)
                return false;

            return (texture1.width == texture2.width && texture1.height == texture2.height && texture1.format == texture2.format);
        }

        public static RenderTextureFormat TextureFormatRenderTextureFormat(TextureFormat format, bool readPixel = false)
        {
            RenderTextureFormat outFormat;
            if (!TextureFormatRenderTextureFormat(format, out outFormat))
                throw new Exception("TextureUtil.ConvertTextureFormat() exception : not support TextureFormat (" + format + ")");
            else
                return outFormat;
        }

        /// <summary>
        /// Maps a texture format to the render texture format used to draw or copy it, returning
        /// false with Default when there is none.
        /// </summary>
        public static bool TextureFormatRenderTextureFormat(TextureFormat format, out RenderTextureFormat outFormat, bool readPixel = false)
        {
            switch (format)
            {
                // RGB24 maps to a 4-channel ARGB32 target.
                case TextureFormat.RGB24:
                    outFormat = RenderTextureFormat.ARGB32;
                    return true;
                case TextureFormat.ARGB4444:
                    outFormat = RenderTextureFormat.ARGB4444;
                    return true;
                case TextureFormat.RGB565:
                    outFormat = RenderTextureFormat.RGB565;
                    return true;
                case TextureFormat.RHalf:
                    outFormat = RenderTextureFormat.RHalf;
                    return true;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                    outFormat = RenderTextureFormat.ARGB32;
                    return true;
                case TextureFormat.BGRA32:
                    outFormat = RenderTextureFormat.BGRA32;
                    return true;
                case TextureFormat.RGHalf:
                    outFormat = RenderTextureFormat.RGHalf;
                    return true;
                case TextureFormat.RFloat:
                    outFormat = RenderTextureFormat.RFloat;
                    return true;
                case TextureFormat.RGFloat:
                    outFormat = RenderTextureFormat.RGFloat;
                    return true;
                case TextureFormat.RGBAFloat:
                    outFormat = RenderTextureFormat.ARGBFloat;
                    return true;
                case TextureFormat.DXT1:
                    // With readPixel set, the compressed formats count as unmapped; otherwise they
                    // map to an uncompressed format.
                    if (readPixel)
                    {
                        outFormat = RenderTextureFormat.Default;
                        return false;
                    }
                    outFormat = RenderTextureFormat.RGB565;
                    return true;
                case TextureFormat.DXT5:
                    if (readPixel)
                    {
                        outFormat = RenderTextureFormat.Default;
                        return false;
                    }
                    outFormat = RenderTextureFormat.ARGB32;
                    return true;
                default:
                    outFormat = RenderTextureFormat.Default;
                    return false;
            }
        }

        public static bool BytesToColors(byte[] bytes, TextureFormat format, ref Color[] colors)
        {
            int bpp = GetTextureFormatBytes(format);
            // The buffer must hold exactly one pixel per colour, e.g. 4 RGBA32 colours need 16
            // bytes; on a mismatch it returns false and leaves colors unchanged.
            if (bytes.Length != (colors.Length * bpp))
                return false;

            for (int i = 0; i < colors.Length; i++) 
                colors[i] = ByteToColor(bytes, i * bpp, format);

            return true;
        }

        /// <summary>
        /// index is the byte offset of the pixel, not its pixel number.
        /// </summary>
        public static Color ByteToColor(byte[] bytes, int index, TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                    return new Color32(0, 0, 0, bytes[index]);
                case TextureFormat.ARGB32:
                    // ARGB32 stores alpha in the first byte, followed by red, green and blue.
                    return new Color32(bytes[index + 1], bytes[index + 2], bytes[index + 3], bytes[index]);
                case TextureFormat.BGRA32:
                    // BGRA32 stores blue first and alpha last.
                    return new Color32(bytes[index + 2], bytes[index + 1], bytes[index + 0], bytes[index + 3]);
                case TextureFormat.R16:
                    // Two bytes form an unsigned 16-bit value normalised to 0..1.
                    float _color16 = BitConverter.ToUInt16(bytes, index) / 65535f;
                    return new Color(_color16, 0, 0);
                case TextureFormat.RFloat:
                    // The four bytes are read in the machine's own byte order.
                    return new Color(BitConverter.ToSingle(bytes, index), 0, 0);
                case TextureFormat.RGBA32:
                    return new Color32(bytes[index], bytes[index + 1], bytes[index + 2], bytes[index + 3]);
                case TextureFormat.RGBA4444:
                    // Each 4-bit channel is divided by 15, so the largest nibble gives 1.
                    return new Color((bytes[index] >> 4) / 15f, (bytes[index] & 15) / 15f, (bytes[index + 1] >> 4) / 15f, (bytes[index + 1] & 15) / 15f);
                case TextureFormat.RGBAFloat:
                    return new Color(BitConverter.ToSingle(bytes, index), BitConverter.ToSingle(bytes, index + 4), BitConverter.ToSingle(bytes, index + 8), BitConverter.ToSingle(bytes, index + 12));
                default:
                    throw new Exception("TextureUtil.ByteToColor() exception : not support TextureFormat (" + format + ")"); 
            }
        }

        // This function is not efficient. Only utility method.
        public static void GetBytes(float value, ref byte[] bytes, int byteIndex)
        {
            // Writes the four bytes of value at byteIndex, always in little-endian order.
            mFloatArray[0] = value;
            if (BitConverter.IsLittleEndian)
            {
                // On a little-endian machine the float's memory is already in the wanted order and
                // is copied as is.
                Buffer.BlockCopy(mFloatArray, 0, bytes, byteIndex, Buffer.ByteLength(mFloatArray));
            }
            else
            {
                // On a big-endian machine the bytes are written in reverse order, so the output
                // stays little-endian.
                Buffer.SetByte(bytes, byteIndex, Buffer.GetByte(mFloatArray, 3));
                Buffer.SetByte(bytes, byteIndex + 1, Buffer.GetByte(mFloatArray, 2));
                Buffer.SetByte(bytes, byteIndex + 2, Buffer.GetByte(mFloatArray, 1));
                Buffer.SetByte(bytes, byteIndex + 3, Buffer.GetByte(mFloatArray, 0));
            }
        }

        public static void ColorToByte(Color color, byte[] bytes, int index, TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                    // The cast truncates, so 0.5 becomes 127 rather than 128.
                    bytes[index] = (byte)(color.a * 255);
                    break;
                case TextureFormat.ARGB32:
                    bytes[index + 0] = (byte)(color.a * 255);
                    bytes[index + 1] = (byte)(color.r * 255);
                    bytes[index + 2] = (byte)(color.g * 255);
                    bytes[index + 3] = (byte)(color.b * 255);
                    break;
                case TextureFormat.BGRA32:
                    bytes[index + 0] = (byte)(color.b * 255);
                    bytes[index + 1] = (byte)(color.g * 255);
                    bytes[index + 2] = (byte)(color.r * 255);
                    bytes[index + 3] = (byte)(color.a * 255);
                    break;
                case TextureFormat.RFloat:
                    GetBytes(color.r, ref bytes, index);
                    break;

                case TextureFormat.RGBA32:
                    bytes[index + 0] = (byte)(color.r * 255);
                    bytes[index + 1] = (byte)(color.g * 255);
                    bytes[index + 2] = (byte)(color.b * 255);
                    bytes[index + 3] = (byte)(color.a * 255);
                    break;


                case TextureFormat.RGBA4444:
                    // Channels are scaled by 15 before packing into 4 bits.
                    bytes[index] = (byte)(((byte)(color.r * 15) << 4) + (byte)(color.g * 15));
                    bytes[index + 1] = (byte)(((byte)(color.b * 15) << 4) + (byte)(color.a * 15));
                    break;
                case TextureFormat.RGBAFloat:
                    // Four little-endian floats at byte offsets 0, 4, 8 and 12 fill the 16 bytes
                    // of one pixel.
                    GetBytes(color.r, ref bytes, index);
                    GetBytes(color.g, ref bytes, index + 4);
                    GetBytes(color.b, ref bytes, index + 8);
                    GetBytes(color.a, ref bytes, index + 12);
                    break;
                default:
                    throw new Exception("TextureUtil.ColorToByte() exception : not support TextureFormat (" + format + ")");
            }
        }

        /// <summary>
        /// Returns the smallest power of two not below textureSize; sizes that already are one come
        /// back unchanged.
        /// </summary>
        public static int RoundUpToPowerOfTwo(int textureSize)
        {
            int resultSize = textureSize;
            if (!IsPowerOfTwo(textureSize))
            {
                // Subtracting one and copying the top set bit into every lower bit gives all ones
                // below it, and adding one carries to the next power: 100 becomes 99, then 127,
                // then 128.
                resultSize--;
                resultSize |= resultSize >> 1;
                resultSize |= resultSize >> 2;
                resultSize |= resultSize >> 4;
                resultSize |= resultSize >> 8;
                resultSize |= resultSize >> 16;
                resultSize++;
            }
            return resultSize;
        }

        public static bool IsPowerOfTwo(int textureSize)
        {
            // A power of two has a single set bit, so clearing its lowest set bit leaves zero; 0
            // passes this test as well.
            return (textureSize & (textureSize - 1)) == 0;
        }


        /// <summary>
        /// Mitchell-Netravali cubic kernel with parameters B and C, evaluated at distance x and
        /// zero from distance 2 on.
        /// </summary>
        static float MitchellNetravali(float x, float B, float C)
        {
            float ax = Mathf.Abs(x);
            // The two pieces meet at distance 1, where both give B/6; with B = C = 0.5 the kernel
            // is 5/6 at 0 and 1/12 at 1.
            if (ax < 1)
                return ((12 - 9 * B - 6 * C) * ax * ax * ax + (-18 + 12 * B + 6 * C) * ax * ax + (6 - 2 * B)) / 6;
            else if ((ax >= 1) && (ax < 2))
                return ((-B - 6 * C) * ax * ax * ax + (6 * B + 30 * C) * ax * ax + (-12 * B - 48 * C) * ax + (8 * B + 24 * C)) / 6;
            else
                return 0;
        }

        public static Texture2D CreateBicubicWeightTexture(int size = 256, float B = 0.5f, float C = 0.5f, TextureFormat format = TextureFormat.RGBAFloat)
        {
            Color[] colors = new Color[size];
            for (int i = 0; i < size; ++i)
            {
                // d runs from 0 to 1 across the texture; size has to be at least 2 so the divisor
                // isn't zero.
                float d = (float)i / (size - 1);
                // The four channels hold the weights of the four taps around a sample at fraction
                // d: distances d+1, d, 1-d and 2-d. At d = 0 with B = C = 0.5 they are 1/12, 5/6,
                // 1/12 and 0, summing to 1.
                colors[i].r = MitchellNetravali(d + 1, B, C);
                colors[i].g = MitchellNetravali(d, B, C);
                colors[i].b = MitchellNetravali(1 - d, B, C);
                colors[i].a = MitchellNetravali(2 - d, B, C);
            }

            // The texture has no mipmaps and is created as linear, so the weights are stored
            // without sRGB conversion.
            Texture2D texture = new Texture2D(size, 1, format, false, true);
            texture.SetPixels(colors);
            texture.Apply();
            return texture;
        }
    }

}
