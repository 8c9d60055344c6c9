// Stand-in for Unity's UnityEngine.Ray: a half line from an origin along a direction that is kept at length 1.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Ray
	{
		[SerializeField]
		Vector3 mOrigin;
		[SerializeField]
		Vector3 mDirection;

		/// <summary>direction is stored normalized.</summary>
		public Ray(Vector3 origin, Vector3 direction)
		{
			mOrigin = origin;
			mDirection = direction.normalized;
		}

		public Vector3 origin
		{
			get { return mOrigin; }
			set { mOrigin = value; }
		}

		/// <summary>Always of length 1 (or zero); setting it normalizes the value.</summary>
		public Vector3 direction
		{
			get { return mDirection; }
			set { mDirection = value.normalized; }
		}

		/// <summary>The point distance units along the ray.</summary>
		public Vector3 GetPoint(float distance)
		{
			return mOrigin + mDirection * distance;
		}

		public override string ToString()
		{
			return ToString("F1");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", mOrigin.ToString(format), mDirection.ToString(format));
		}
	}
}
