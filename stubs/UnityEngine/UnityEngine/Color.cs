// Stand-in for Unity's UnityEngine.Color: an RGBA colour of floats (0 to 1), with Unity's named colours and approximate ==.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		#region Named colours

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		/// <summary>Unity's yellow is slightly orange: (1, 235/255, 4/255).</summary>
		public static Color yellow { get { return new Color(1f, 235f / 255f, 4f / 255f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		#endregion

		#region Instance members

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return r;
					case 1: return g;
					case 2: return b;
					case 3: return a;
					default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: r = value; break;
					case 1: g = value; break;
					case 2: b = value; break;
					case 3: a = value; break;
					default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
				}
			}
		}

		/// <summary>Perceived brightness.</summary>
		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

		/// <summary>This sRGB colour in linear space.</summary>
		public Color linear { get { return new Color(ToLinear(r), ToLinear(g), ToLinear(b), a); } }

		/// <summary>This linear colour in sRGB space.</summary>
		public Color gamma { get { return new Color(ToGamma(r), ToGamma(g), ToGamma(b), a); } }

		static float ToLinear(float value)
		{
			if (value <= 0.04045f)
			{
				return value / 12.92f;
			}
			return (float)Math.Pow((value + 0.055) / 1.055, 2.4);
		}

		static float ToGamma(float value)
		{
			if (value <= 0.0031308f)
			{
				return value * 12.92f;
			}
			return (float)(1.055 * Math.Pow(value, 1.0 / 2.4) - 0.055);
		}

		#endregion

		#region Static functions

		/// <summary>Interpolates each channel, t clamped to [0, 1].</summary>
		public static Color Lerp(Color a, Color b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		/// <summary>A colour from hue, saturation and value, all from 0 to 1; alpha 1.</summary>
		public static Color HSVToRGB(float H, float S, float V)
		{
			return HSVToRGB(H, S, V, true);
		}

		/// <summary>
		/// Unity pairs this with RGBToHSV, which this stub lacks.
		/// </summary>
		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			Color result = white;
			if (S == 0f)
			{
				result.r = V;
				result.g = V;
				result.b = V;
			}
			else
			{
				float h = (H - (float)Math.Floor(H)) * 6f;
				int sector = (int)Math.Floor(h);
				float f = h - sector;
				float p = V * (1f - S);
				float q = V * (1f - S * f);
				float t = V * (1f - S * (1f - f));
				switch (sector)
				{
					case 0: result.r = V; result.g = t; result.b = p; break;
					case 1: result.r = q; result.g = V; result.b = p; break;
					case 2: result.r = p; result.g = V; result.b = t; break;
					case 3: result.r = p; result.g = q; result.b = V; break;
					case 4: result.r = t; result.g = p; result.b = V; break;
					default: result.r = V; result.g = p; result.b = q; break;
				}
			}
			if (!hdr)
			{
				result.r = Mathf.Clamp01(result.r);
				result.g = Mathf.Clamp01(result.g);
				result.b = Mathf.Clamp01(result.b);
			}
			return result;
		}

		#endregion

		#region Operators and conversions

		public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator /(Color a, float b) { return new Color(a.r / b, a.g / b, a.b / b, a.a / b); }

		/// <summary>Approximate, as Vector4's ==.</summary>
		public static bool operator ==(Color lhs, Color rhs) { return (Vector4)lhs == (Vector4)rhs; }
		public static bool operator !=(Color lhs, Color rhs) { return !(lhs == rhs); }

		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		#endregion

		#region Object

		public override bool Equals(object other)
		{
			return other is Color && Equals((Color)other);
		}

		/// <summary>Exact comparison, unlike ==.</summary>
		public bool Equals(Color other)
		{
			return r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
		}

		public override int GetHashCode()
		{
			// HashCode.Combine is seeded anew in each process, so unlike Unity's hash, which is
			// that of the matching Vector4, this value changes between runs.
			return HashCode.Combine(r, g, b, a);
		}

		public override string ToString()
		{
			return ToString("F3");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})",
				r.ToString(format, CultureInfo.InvariantCulture), g.ToString(format, CultureInfo.InvariantCulture),
				b.ToString(format, CultureInfo.InvariantCulture), a.ToString(format, CultureInfo.InvariantCulture));
		}

		#endregion
	}
}
