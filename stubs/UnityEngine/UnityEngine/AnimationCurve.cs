// Stand-in for Unity's UnityEngine.AnimationCurve: a curve through keyframes. Evaluate
// interpolates between the two keys around the time with a cubic Hermite spline built from
// their tangents (an infinite tangent holds the value as a step), and clamps to the first and
// last keys outside them.
using System;

namespace UnityEngine
{
	public class AnimationCurve
	{
		Keyframe[] mKeys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		/// <summary>A copy of the keys, in time order; setting them sorts a copy.</summary>
		public Keyframe[] keys
		{
			get { return (Keyframe[])mKeys.Clone(); }
			set
			{
				mKeys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(mKeys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		/// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd).</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}

		/// <summary>An S-curve from (timeStart, valueStart) to (timeEnd, valueEnd), flat at both ends.</summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public float Evaluate(float time)
		{
			if (mKeys.Length == 0)
				return 0f;

			if (time <= mKeys[0].time)
				return mKeys[0].value;

			int last = mKeys.Length - 1;
			if (time >= mKeys[last].time)
				return mKeys[last].value;

			int next = 1;
			while (mKeys[next].time < time)
				next++;

			Keyframe k0 = mKeys[next - 1], k1 = mKeys[next];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;

			float s = (time - k0.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * dt * k1.inTangent;
		}
	}
}
