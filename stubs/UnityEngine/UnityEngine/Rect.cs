// Stand-in for Unity's UnityEngine.Rect: a 2D rectangle from a corner (x, y) and a width and height, which may be negative.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// A value rectangle whose corner (x, y) is its min edges and whose max edges are x + width and
	/// y + height. Setting a min edge keeps the max edge fixed, so width or height changes. A
	/// negative size is mirrored only in the tests that take allowInverse.
	/// </summary>
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			x = position.x;
			y = position.y;
			width = size.x;
			height = size.y;
		}

		public Rect(Rect source)
		{
			x = source.x;
			y = source.y;
			width = source.width;
			height = source.height;
		}

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		#region Derived values

		public Vector2 position
		{
			get { return new Vector2(x, y); }
			set { x = value.x; y = value.y; }
		}

		/// <summary>Setting it moves the rectangle, keeping its size.</summary>
		public Vector2 center
		{
			get { return new Vector2(x + width / 2f, y + height / 2f); }
			set { x = value.x - width / 2f; y = value.y - height / 2f; }
		}

		public Vector2 size
		{
			get { return new Vector2(width, height); }
			set { width = value.x; height = value.y; }
		}

		/// <summary>Setting it moves the corner (x, y), keeping xMax.</summary>
		public float xMin
		{
			get { return x; }
			set { float oldMax = xMax; x = value; width = oldMax - x; }
		}

		/// <summary>Setting it moves the corner (x, y), keeping yMax.</summary>
		public float yMin
		{
			get { return y; }
			set { float oldMax = yMax; y = value; height = oldMax - y; }
		}

		public float xMax
		{
			get { return x + width; }
			set { width = value - x; }
		}

		public float yMax
		{
			get { return y + height; }
			set { height = value - y; }
		}

		public Vector2 min
		{
			get { return new Vector2(xMin, yMin); }
			set { xMin = value.x; yMin = value.y; }
		}

		public Vector2 max
		{
			get { return new Vector2(xMax, yMax); }
			set { xMax = value.x; yMax = value.y; }
		}

		public void Set(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		#endregion

		#region Tests

		/// <summary>True for points from the min edges up to, but not on, the max edges.</summary>
		public bool Contains(Vector2 point)
		{
			return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
		}

		public bool Contains(Vector3 point)
		{
			return Contains(new Vector2(point.x, point.y));
		}

		/// <summary>With allowInverse, a negative width or height counts as the mirrored rectangle.</summary>
		public bool Contains(Vector3 point, bool allowInverse)
		{
			if (!allowInverse)
			{
				return Contains(point);
			}
			return Normalized(this).Contains(point);
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		public bool Overlaps(Rect other, bool allowInverse)
		{
			if (!allowInverse)
			{
				return Overlaps(other);
			}
			return Normalized(this).Overlaps(Normalized(other));
		}

		static Rect Normalized(Rect r)
		{
			if (r.width < 0f)
			{
				r.x += r.width;
				r.width = -r.width;
			}
			if (r.height < 0f)
			{
				r.y += r.height;
				r.height = -r.height;
			}
			return r;
		}

		#endregion

		#region Normalized coordinates

		/// <summary>The point at the given 0-to-1 coordinates inside the rectangle.</summary>
		public static Vector2 NormalizedToPoint(Rect rectangle, Vector2 normalizedRectCoordinates)
		{
			return new Vector2(
				Mathf.Lerp(rectangle.x, rectangle.xMax, normalizedRectCoordinates.x),
				Mathf.Lerp(rectangle.y, rectangle.yMax, normalizedRectCoordinates.y));
		}

		/// <summary>The 0-to-1 coordinates of a point inside the rectangle.</summary>
		public static Vector2 PointToNormalized(Rect rectangle, Vector2 point)
		{
			return new Vector2(
				Mathf.InverseLerp(rectangle.x, rectangle.xMax, point.x),
				Mathf.InverseLerp(rectangle.y, rectangle.yMax, point.y));
		}

		#endregion

		#region Operators and object

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.width == rhs.width && lhs.height == rhs.height;
		}

		public static bool operator !=(Rect lhs, Rect rhs) { return !(lhs == rhs); }

		public override bool Equals(object other)
		{
			return other is Rect && Equals((Rect)other);
		}

		public bool Equals(Rect other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(x, y, width, height);
		}

		public override string ToString()
		{
			return ToString("F2");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0}, y:{1}, width:{2}, height:{3})",
				x.ToString(format, CultureInfo.InvariantCulture), y.ToString(format, CultureInfo.InvariantCulture),
				width.ToString(format, CultureInfo.InvariantCulture), height.ToString(format, CultureInfo.InvariantCulture));
		}

		#endregion
	}
}
