// Stand-in for Unity's UnityEngine.Plane: an infinite plane, the points p with Dot(normal, p) + distance == 0.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Plane
	{
		/// <summary>Unit normal; the positive side is the one it points to.</summary>
		public Vector3 normal;
		/// <summary>Signed distance from the plane to the origin, along the normal.</summary>
		public float distance;

		/// <summary>The plane with the given normal through inPoint.</summary>
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			distance = -Vector3.Dot(normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			normal = inNormal.normalized;
			distance = d;
		}

		/// <summary>The plane through three points, with normal Cross(b - a, c - a) normalized.</summary>
		public Plane(Vector3 a, Vector3 b, Vector3 c)
		{
			normal = Vector3.Cross(b - a, c - a).normalized;
			distance = -Vector3.Dot(normal, a);
		}

		public Plane flipped { get { return new Plane(-normal, -distance); } }

		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			distance = -Vector3.Dot(normal, inPoint);
		}

		public void Set3Points(Vector3 a, Vector3 b, Vector3 c)
		{
			this = new Plane(a, b, c);
		}

		public void Flip()
		{
			normal = -normal;
			distance = -distance;
		}

		public void Translate(Vector3 translation)
		{
			distance += Vector3.Dot(normal, translation);
		}

		public static Plane Translate(Plane plane, Vector3 translation)
		{
			plane.Translate(translation);
			return plane;
		}

		/// <summary>Signed: positive on the side the normal points to.</summary>
		public float GetDistanceToPoint(Vector3 point)
		{
			return Vector3.Dot(normal, point) + distance;
		}

		public bool GetSide(Vector3 point)
		{
			return GetDistanceToPoint(point) > 0f;
		}

		public bool SameSide(Vector3 inPt0, Vector3 inPt1)
		{
			float d0 = GetDistanceToPoint(inPt0);
			float d1 = GetDistanceToPoint(inPt1);
			return (d0 > 0f && d1 > 0f) || (d0 <= 0f && d1 <= 0f);
		}

		public Vector3 ClosestPointOnPlane(Vector3 point)
		{
			return point - normal * GetDistanceToPoint(point);
		}

		/// <summary>
		/// Where the ray meets the plane: enter is the distance along the ray; false (enter 0) when the
		/// ray is parallel, and false with a negative enter when the plane is behind the ray.
		/// </summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -GetDistanceToPoint(ray.origin);
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1})",
				normal.ToString(format), distance.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
