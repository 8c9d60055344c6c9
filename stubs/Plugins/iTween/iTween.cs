// Stand-in for iTween: tweens of a game object's position, scale or rotation, each a component
// added to the object that moves its transform a little every frame, over the time and with the
// easing asked, then sends the completion message. The arguments come in a Hashtable made by
// Hash (keys in any letter case): "position" / "scale" / "rotation" (the target, a Vector3; the
// rotation in euler angles), "time" (seconds, 1 by default), "delay" (seconds), "easeType" (an
// EaseType or its name; easeOutExpo by default), "islocal" (local position or rotation; false by
// default), "oncomplete" (the message sent at the end), "oncompletetarget" (the game object it is
// sent to; the tweened one by default) and "oncompleteparams" (its value).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInQuad,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeInQuart,
		easeOutQuart,
		easeInOutQuart,
		easeInQuint,
		easeOutQuint,
		easeInOutQuint,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		easeInCirc,
		easeOutCirc,
		easeInOutCirc,
		linear,
		spring,
		easeInBounce,
		easeOutBounce,
		easeInOutBounce,
		easeInBack,
		easeOutBack,
		easeInOutBack,
		easeInElastic,
		easeOutElastic,
		easeInOutElastic,
	}

	/// <summary>What a tween changes; its name is the type that Stop takes ("move", "scale", "rotate").</summary>
	private enum TweenType
	{
		move,
		scale,
		rotate,
	}

	private TweenType mType;
	private Vector3 mTo;
	private Vector3 mFrom;
	private float mTime;
	private float mDelay;
	private EaseType mEaseType;
	private bool mIsLocal;
	private string mOnComplete;
	private GameObject mOnCompleteTarget;
	private object mOnCompleteParams;

	private float mElapsed;
	private bool mRunning;
	private bool mStopped;

	#region Static API
	/// <summary>Makes the argument table from key, value, key, value...</summary>
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
			throw new ArgumentException("iTween.Hash() needs key and value pairs, got " + args.Length + " arguments");

		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	/// <summary>Moves the object to "position" (world, or local with "islocal").</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, TweenType.move, "position", args);
	}

	/// <summary>Scales the object to "scale" (its local scale).</summary>
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, TweenType.scale, "scale", args);
	}

	/// <summary>Rotates the object to the euler angles "rotation" (world, or local with "islocal"), the short way round.</summary>
	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, TweenType.rotate, "rotation", args);
	}

	/// <summary>Stops every tween of the object where it is, without the completion message.</summary>
	public static void Stop(GameObject target)
	{
		Stop(target, null);
	}

	/// <summary>Stops the object's tweens of that type ("move", "scale", "rotate").</summary>
	public static void Stop(GameObject target, string type)
	{
		if (!target)
			return;

		foreach (iTween tween in target.GetComponents<iTween>())
		{
			if (type == null || string.Equals(tween.mType.ToString(), type, StringComparison.OrdinalIgnoreCase))
				tween.Finish(false);
		}
	}
	#endregion

	private static void Launch(GameObject target, TweenType type, string valueKey, Hashtable args)
	{
		if (!target)
			return;

		object to = Get(args, valueKey);
		if (!(to is Vector3))
		{
			Debug.LogError("iTween." + type + " : \"" + valueKey + "\" must be a Vector3 (" + target.name + ")");
			return;
		}

		// A new tween of a type takes over from the one running on the object.
		Stop(target, type.ToString());

		iTween tween = target.AddComponent<iTween>();
		tween.mType = type;
		tween.mTo = (Vector3)to;
		tween.mTime = Math.Max(0f, GetFloat(args, "time", 1f));
		tween.mDelay = Math.Max(0f, GetFloat(args, "delay", 0f));
		tween.mEaseType = GetEaseType(args);
		tween.mIsLocal = Get(args, "islocal") is bool && (bool)Get(args, "islocal");
		tween.mOnComplete = Get(args, "oncomplete") as string;
		tween.mOnCompleteTarget = Get(args, "oncompletetarget") as GameObject;
		tween.mOnCompleteParams = Get(args, "oncompleteparams");
	}

	private static object Get(Hashtable args, string key)
	{
		foreach (DictionaryEntry entry in args)
		{
			if (string.Equals(entry.Key as string, key, StringComparison.OrdinalIgnoreCase))
				return entry.Value;
		}
		return null;
	}

	private static float GetFloat(Hashtable args, string key, float defaultValue)
	{
		object value = Get(args, key);
		if (value == null)
			return defaultValue;
		return Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	private static EaseType GetEaseType(Hashtable args)
	{
		object value = Get(args, "easetype");
		if (value is EaseType)
			return (EaseType)value;

		EaseType easeType;
		if (value is string && Enum.TryParse((string)value, true, out easeType))
			return easeType;
		return EaseType.easeOutExpo;
	}

	#region Frame loop
	private void Update()
	{
		if (mStopped)
			return;

		mElapsed += Time.deltaTime;
		if (mElapsed < mDelay)
			return;

		// The start is where the object is when the delay is over.
		if (!mRunning)
		{
			mRunning = true;
			mFrom = Read();
			if (mType == TweenType.rotate)
				mTo = new Vector3(mFrom.x + Mathf.DeltaAngle(mFrom.x, mTo.x), mFrom.y + Mathf.DeltaAngle(mFrom.y, mTo.y), mFrom.z + Mathf.DeltaAngle(mFrom.z, mTo.z));
		}

		float t = mTime > 0f ? Mathf.Clamp01((mElapsed - mDelay) / mTime) : 1f;
		Write(Vector3.LerpUnclamped(mFrom, mTo, Ease(mEaseType, t)));

		if (t >= 1f)
			Finish(true);
	}
	#endregion

	private Vector3 Read()
	{
		switch (mType)
		{
			case TweenType.move: return mIsLocal ? transform.localPosition : transform.position;
			case TweenType.scale: return transform.localScale;
			default: return mIsLocal ? transform.localEulerAngles : transform.eulerAngles;
		}
	}

	private void Write(Vector3 value)
	{
		switch (mType)
		{
			case TweenType.move:
				if (mIsLocal) transform.localPosition = value; else transform.position = value;
				break;
			case TweenType.scale:
				transform.localScale = value;
				break;
			default:
				if (mIsLocal) transform.localEulerAngles = value; else transform.eulerAngles = value;
				break;
		}
	}

	/// <summary>Ends the tween: it updates no more and its component goes; a completed one sends its message.</summary>
	private void Finish(bool completed)
	{
		if (mStopped)
			return;

		mStopped = true;
		enabled = false;
		Destroy(this);

		if (completed && !string.IsNullOrEmpty(mOnComplete))
		{
			GameObject receiver = mOnCompleteTarget ? mOnCompleteTarget : gameObject;
			if (mOnCompleteParams != null)
				receiver.SendMessage(mOnComplete, mOnCompleteParams, SendMessageOptions.DontRequireReceiver);
			else
				receiver.SendMessage(mOnComplete, SendMessageOptions.DontRequireReceiver);
		}
	}

	#region Easing
	/// <summary>The share of the way covered at t (0 to 1) of the time; may leave 0..1 on the way for back, elastic and spring.</summary>
	private static float Ease(EaseType easeType, float t)
	{
		switch (easeType)
		{
			case EaseType.linear: return t;
			case EaseType.spring: return Spring(t);

			case EaseType.easeInQuad: return t * t;
			case EaseType.easeOutQuad: return Out(t, x => x * x);
			case EaseType.easeInOutQuad: return InOut(t, x => x * x);

			case EaseType.easeInCubic: return t * t * t;
			case EaseType.easeOutCubic: return Out(t, x => x * x * x);
			case EaseType.easeInOutCubic: return InOut(t, x => x * x * x);

			case EaseType.easeInQuart: return t * t * t * t;
			case EaseType.easeOutQuart: return Out(t, x => x * x * x * x);
			case EaseType.easeInOutQuart: return InOut(t, x => x * x * x * x);

			case EaseType.easeInQuint: return t * t * t * t * t;
			case EaseType.easeOutQuint: return Out(t, x => x * x * x * x * x);
			case EaseType.easeInOutQuint: return InOut(t, x => x * x * x * x * x);

			case EaseType.easeInSine: return SineIn(t);
			case EaseType.easeOutSine: return Out(t, SineIn);
			case EaseType.easeInOutSine: return InOut(t, SineIn);

			case EaseType.easeInExpo: return ExpoIn(t);
			case EaseType.easeOutExpo: return Out(t, ExpoIn);
			case EaseType.easeInOutExpo: return InOut(t, ExpoIn);

			case EaseType.easeInCirc: return CircIn(t);
			case EaseType.easeOutCirc: return Out(t, CircIn);
			case EaseType.easeInOutCirc: return InOut(t, CircIn);

			case EaseType.easeInBounce: return 1f - BounceOut(1f - t);
			case EaseType.easeOutBounce: return BounceOut(t);
			case EaseType.easeInOutBounce: return InOut(t, x => 1f - BounceOut(1f - x));

			case EaseType.easeInBack: return BackIn(t);
			case EaseType.easeOutBack: return Out(t, BackIn);
			case EaseType.easeInOutBack: return InOut(t, BackIn);

			case EaseType.easeInElastic: return ElasticIn(t);
			case EaseType.easeOutElastic: return Out(t, ElasticIn);
			case EaseType.easeInOutElastic: return InOut(t, ElasticIn);
		}
		return t;
	}

	/// <summary>The ease-in curve played backwards: fast at first, slow at the end.</summary>
	private static float Out(float t, Func<float, float> easeIn)
	{
		return 1f - easeIn(1f - t);
	}

	/// <summary>The ease-in curve over the first half, its mirror over the second.</summary>
	private static float InOut(float t, Func<float, float> easeIn)
	{
		return t < 0.5f ? easeIn(t * 2f) / 2f : 1f - easeIn((1f - t) * 2f) / 2f;
	}

	private static float SineIn(float t)
	{
		return 1f - Mathf.Cos(t * Mathf.PI / 2f);
	}

	private static float ExpoIn(float t)
	{
		return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
	}

	private static float CircIn(float t)
	{
		return 1f - Mathf.Sqrt(Math.Max(0f, 1f - t * t));
	}

	/// <summary>Pulls back a little before going forward.</summary>
	private static float BackIn(float t)
	{
		const float overshoot = 1.70158f;
		return t * t * ((overshoot + 1f) * t - overshoot);
	}

	/// <summary>Swings with growing amplitude, ending at full strength.</summary>
	private static float ElasticIn(float t)
	{
		if (t <= 0f || t >= 1f)
			return t;
		const float period = 0.3f;
		return -Mathf.Pow(2f, 10f * (t - 1f)) * Mathf.Sin((t - 1f - period / 4f) * (2f * Mathf.PI) / period);
	}

	/// <summary>Falls and bounces on the end with smaller and smaller bounces.</summary>
	private static float BounceOut(float t)
	{
		const float n = 7.5625f;
		const float d = 2.75f;
		if (t < 1f / d)
			return n * t * t;
		if (t < 2f / d)
		{
			t -= 1.5f / d;
			return n * t * t + 0.75f;
		}
		if (t < 2.5f / d)
		{
			t -= 2.25f / d;
			return n * t * t + 0.9375f;
		}
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	/// <summary>Overshoots the end and settles on it in damped swings.</summary>
	private static float Spring(float t)
	{
		if (t >= 1f)
			return 1f;
		return 1f - Mathf.Cos(t * Mathf.PI * 4.5f) * Mathf.Pow(1f - t, 2.2f);
	}
	#endregion
}
