// Stand-in for Unity's UnityEngine.Random: a seedable static random source (xorshift128), the same sequence for the same InitState seed.
using System;

namespace UnityEngine
{
	public static class Random
	{
		/// <summary>The whole state of the generator, to save with state and restore later.</summary>
		[Serializable]
		public struct State
		{
			[SerializeField]
			internal uint s0;
			[SerializeField]
			internal uint s1;
			[SerializeField]
			internal uint s2;
			[SerializeField]
			internal uint s3;
		}

		static State sState;
		static int sSeed;

		static Random()
		{
			InitState((int)DateTime.UtcNow.Ticks ^ Environment.TickCount);
		}

		#region Seeding

		/// <summary>Restarts the generator: the same seed gives the same sequence.</summary>
		public static void InitState(int seed)
		{
			sSeed = seed;
			// Spread the seed over the four words (Knuth's multiplier), as a Mersenne Twister seeds.
			uint s = (uint)seed;
			sState.s0 = s;
			sState.s1 = sState.s0 * 1812433253u + 1u;
			sState.s2 = sState.s1 * 1812433253u + 1u;
			sState.s3 = sState.s2 * 1812433253u + 1u;
		}

		[Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
		public static int seed
		{
			get { return sSeed; }
			set { InitState(value); }
		}

		public static State state
		{
			get { return sState; }
			set { sState = value; }
		}

		static uint NextUInt()
		{
			uint t = sState.s0 ^ (sState.s0 << 11);
			sState.s0 = sState.s1;
			sState.s1 = sState.s2;
			sState.s2 = sState.s3;
			sState.s3 = sState.s3 ^ (sState.s3 >> 19) ^ t ^ (t >> 8);
			return sState.s3;
		}

		#endregion

		#region Numbers

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value
		{
			get { return (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF; }
		}

		/// <summary>A float between min and max, both included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>An int from min up to max, max excluded (from max excluded up to min when max is below min; min when equal).</summary>
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return (int)(min + (long)(NextUInt() % (ulong)((long)max - min)));
			}
			if (min > max)
			{
				return (int)(min - (long)(NextUInt() % (ulong)((long)min - max)));
			}
			return min;
		}

		#endregion

		#region Geometry

		/// <summary>A point inside or on the circle of radius 1, evenly spread over its area.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = value * 2.0 * Math.PI;
				double radius = Math.Sqrt(value);
				return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
			}
		}

		/// <summary>A point on the sphere of radius 1, evenly spread over its surface.</summary>
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = Range(-1f, 1f);
				double angle = value * 2.0 * Math.PI;
				double ring = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
				return new Vector3((float)(ring * Math.Cos(angle)), (float)(ring * Math.Sin(angle)), (float)z);
			}
		}

		/// <summary>A point inside or on the sphere of radius 1, evenly spread over its volume.</summary>
		public static Vector3 insideUnitSphere
		{
			get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); }
		}

		/// <summary>A rotation drawn evenly from all rotations.</summary>
		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = value;
				double u2 = value * 2.0 * Math.PI;
				double u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1);
				double b = Math.Sqrt(u1);
				return Quaternion.Normalize(new Quaternion(
					(float)(a * Math.Sin(u2)),
					(float)(a * Math.Cos(u2)),
					(float)(b * Math.Sin(u3)),
					(float)(b * Math.Cos(u3))));
			}
		}

		public static Quaternion rotation
		{
			get { return rotationUniform; }
		}

		#endregion

		#region Colours

		public static Color ColorHSV()
		{
			return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		}

		public static Color ColorHSV(float hueMin, float hueMax)
		{
			return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
		}

		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
		{
			return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
		}

		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
		{
			return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
		}

		/// <summary>A colour with hue, saturation, value and alpha each drawn between its bounds.</summary>
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
		{
			float h = Mathf.Lerp(hueMin, hueMax, value);
			float s = Mathf.Lerp(saturationMin, saturationMax, value);
			float v = Mathf.Lerp(valueMin, valueMax, value);
			Color color = Color.HSVToRGB(h, s, v, true);
			color.a = Mathf.Lerp(alphaMin, alphaMax, value);
			return color;
		}

		#endregion
	}
}
