using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Splits a simple polygon (points in order, either winding) into triangles by cutting off
	/// ears.
	/// </summary>
	public class Triangulator
	{
		private Vector2[] mPoints;

		public Triangulator(Vector2[] points)
		{
			mPoints = points ?? new Vector2[0];
		}

		/// <summary>
		/// Indices into the points, three to a triangle, each wound as the polygon is.
		/// </summary>
		public int[] Triangulate()
		{
			var result = new List<int>();
			int count = mPoints.Length;
			if (count < 3)
				return result.ToArray();

			var remaining = new List<int>(count);
			for (int i = 0; i < count; ++i)
				remaining.Add(i);

			bool counterClockwise = SignedArea() > 0f;

			// Each pass cuts one ear; a pass that finds none means the polygon is degenerate.
			int guard = count * count;
			while (remaining.Count > 3 && guard-- > 0)
			{
				bool cut = false;
				for (int i = 0; i < remaining.Count; ++i)
				{
					int prev = remaining[(i + remaining.Count - 1) % remaining.Count];
					int cur = remaining[i];
					int next = remaining[(i + 1) % remaining.Count];

					if (!IsEar(prev, cur, next, remaining, counterClockwise))
						continue;

					result.Add(prev);
					result.Add(cur);
					result.Add(next);
					remaining.RemoveAt(i);
					cut = true;
					break;
				}

				if (!cut)
					break;
			}

			if (remaining.Count == 3)
			{
				result.Add(remaining[0]);
				result.Add(remaining[1]);
				result.Add(remaining[2]);
			}

			return result.ToArray();
		}

		private float SignedArea()
		{
			float area = 0f;
			for (int i = 0, j = mPoints.Length - 1; i < mPoints.Length; j = i++)
				area += mPoints[j].x * mPoints[i].y - mPoints[i].x * mPoints[j].y;
			return area * 0.5f;
		}

		private static float Cross(Vector2 a, Vector2 b, Vector2 c)
		{
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		private bool IsEar(int prev, int cur, int next, List<int> remaining, bool counterClockwise)
		{
			Vector2 a = mPoints[prev];
			Vector2 b = mPoints[cur];
			Vector2 c = mPoints[next];

			// A reflex corner is no ear.
			float cross = Cross(a, b, c);
			if (counterClockwise ? cross <= 0f : cross >= 0f)
				return false;

			// Nor is a corner whose triangle holds another point.
			for (int i = 0; i < remaining.Count; ++i)
			{
				int index = remaining[i];
				if (index == prev || index == cur || index == next)
					continue;

				if (IsInside(mPoints[index], a, b, c))
					return false;
			}

			return true;
		}

		private static bool IsInside(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
		{
			float d1 = Cross(a, b, p);
			float d2 = Cross(b, c, p);
			float d3 = Cross(c, a, p);
			bool hasNegative = d1 < 0f || d2 < 0f || d3 < 0f;
			bool hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;
			return !(hasNegative && hasPositive);
		}
	}
}
