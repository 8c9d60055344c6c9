using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen
{
	/// <summary>
	/// Tweens its object's local position, rotation and scale and its Graphic's colour from the
	/// "from" values to the "to" values over duration seconds, eased, frame by frame. A static,
	/// iTween-like call (Hash, ScaleTo) tweens any object through a temporary Tweener.
	/// </summary>
	public class Tweener : MonoBehaviour
	{
		/// <summary>
		/// After linear the curves come in threes: in, out, in-out.
		/// </summary>
		public enum EaseType
		{
			linear,
			easeInQuad,
			easeOutQuad,
			easeInOutQuad,
			easeInCubic,
			easeOutCubic,
			easeInOutCubic,
			easeInSine,
			easeOutSine,
			easeInOutSine,
			easeInBack,
			easeOutBack,
			easeInOutBack,
			easeInBounce,
			easeOutBounce,
			easeInOutBounce,
		}

		/// <summary>
		/// Keys of the table that Hash builds for the static tweens.
		/// </summary>
		public enum HashKey
		{
			scale,
			time,
			easeType,
		}

		/// <summary>
		/// The eased value between start and end, for value from 0 to 1.
		/// </summary>
		public delegate float EasingFunction(float start, float end, float value);

		public float duration = 1f;
		/// <summary>
		/// Multiplies the passing of time; 2 plays twice as fast.
		/// </summary>
		public float playbackSpeed = 1f;
		public EaseType easeType = EaseType.linear;
		/// <summary>
		/// Goes to the "to" values and back within duration.
		/// </summary>
		public bool pingPong = false;
		/// <summary>
		/// Destroys the game object when the tween ends.
		/// </summary>
		public bool destroyOnEnd = false;

		public bool tweenPosition = false;
		public Vector3 positionFrom = Vector3.zero;
		public Vector3 positionTo = Vector3.zero;

		public bool tweenRotation = false;
		public Vector3 rotationFrom = Vector3.zero;
		public Vector3 rotationTo = Vector3.zero;

		public bool tweenScale = false;
		public Vector3 scaleFrom = Vector3.one;
		public Vector3 scaleTo = Vector3.one;

		public bool tweenColor = false;
		/// <summary>
		/// The Graphic whose colour is tweened; the one on this object when not set.
		/// </summary>
		public Graphic graphic;
		public Color colorFrom = Color.white;
		public Color colorTo = Color.white;

		public bool isPlaying { get; private set; }
		public float elapsed { get; private set; }

		/// <summary>
		/// Made by a static tween: only the component goes at the end.
		/// </summary>
		private bool mTemporary;

		#region Static
		/// <summary>
		/// A table of key and value pairs: Hash(HashKey.scale, Vector3.one, HashKey.time, 0.5f).
		/// </summary>
		public static Hashtable Hash(params object[] args)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i + 1 < args.Length; i += 2)
				table[args[i]] = args[i + 1];
			return table;
		}

		/// <summary>
		/// Tweens the target's local scale from its current one to HashKey.scale, in HashKey.time
		/// seconds (1 when not given) with HashKey.easeType. An earlier ScaleTo on the target stops.
		/// </summary>
		public static Tweener ScaleTo(GameObject target, Hashtable args)
		{
			if (!target)
				return null;

			Tweener[] tweeners = target.GetComponents<Tweener>();
			for (int i = 0; i < tweeners.Length; i++)
			{
				if (tweeners[i].mTemporary && tweeners[i].tweenScale)
				{
					tweeners[i].isPlaying = false;
					Destroy(tweeners[i]);
				}
			}

			Tweener tweener = target.AddComponent<Tweener>();
			tweener.mTemporary = true;
			tweener.tweenScale = true;
			tweener.scaleFrom = target.transform.localScale;
			tweener.scaleTo = args != null && args.ContainsKey(HashKey.scale) ? (Vector3)args[HashKey.scale] : tweener.scaleFrom;
			tweener.duration = args != null && args.ContainsKey(HashKey.time) ? Convert.ToSingle(args[HashKey.time]) : 1f;
			tweener.easeType = args != null && args.ContainsKey(HashKey.easeType) ? (EaseType)args[HashKey.easeType] : EaseType.linear;
			tweener.Play();
			return tweener;
		}

		public static EasingFunction GetEasingFunction(EaseType easeType)
		{
			return (start, end, value) => start + (end - start) * Ease(easeType, value);
		}

		/// <summary>
		/// The eased fraction for t from 0 to 1. Out and in-out curves are made from the in curve.
		/// </summary>
		public static float Ease(EaseType easeType, float t)
		{
			if (easeType == EaseType.linear)
				return t;

			int index = (int)easeType - 1;
			int curve = index / 3;
			switch (index % 3)
			{
				case 0:
					return EaseIn(curve, t);
				case 1:
					return 1f - EaseIn(curve, 1f - t);
				default:
					return t < 0.5f ? EaseIn(curve, t * 2f) * 0.5f : 1f - EaseIn(curve, 2f - t * 2f) * 0.5f;
			}
		}

		/// <summary>
		/// Curves in EaseType order: quad, cubic, sine, back, bounce.
		/// </summary>
		private static float EaseIn(int curve, float t)
		{
			switch (curve)
			{
				case 0:
					return t * t;
				case 1:
					return t * t * t;
				case 2:
					return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
				case 3:
					// Pulls back about 10% before it goes on.
					const float overshoot = 1.70158f;
					return t * t * ((overshoot + 1f) * t - overshoot);
				default:
					return 1f - BounceOut(1f - t);
			}
		}

		/// <summary>
		/// Four falling arcs, each lower than the last, ending at 1.
		/// </summary>
		private static float BounceOut(float t)
		{
			const float k = 7.5625f;
			if (t < 1f / 2.75f)
				return k * t * t;
			if (t < 2f / 2.75f)
			{
				t -= 1.5f / 2.75f;
				return k * t * t + 0.75f;
			}
			if (t < 2.5f / 2.75f)
			{
				t -= 2.25f / 2.75f;
				return k * t * t + 0.9375f;
			}
			t -= 2.625f / 2.75f;
			return k * t * t + 0.984375f;
		}
		#endregion

		#region UGUI Event Functions
		protected virtual void Update()
		{
			if (!isPlaying)
				return;

			elapsed += Time.deltaTime * playbackSpeed;
			if (elapsed < duration)
			{
				Apply(elapsed / duration);
				return;
			}

			Apply(1f);
			isPlaying = false;

			if (destroyOnEnd)
				Destroy(gameObject);
			else if (mTemporary)
				Destroy(this);
		}
		#endregion

		/// <summary>
		/// Starts again from the "from" values, which are set at once.
		/// </summary>
		public void Play()
		{
			if (tweenColor && !graphic)
				graphic = GetComponent<Graphic>();

			elapsed = 0f;
			isPlaying = true;
			Apply(0f);
		}

		/// <summary>
		/// Plays a copy of this object beside it; the copy is destroyed when its tween ends.
		/// </summary>
		public Tweener PlayClone()
		{
			int index = Array.IndexOf(GetComponents<Tweener>(), this);

			GameObject clone = Instantiate(gameObject, transform.parent);
			clone.SetActive(true);

			Tweener tweener = clone.GetComponents<Tweener>()[index];
			tweener.destroyOnEnd = true;
			tweener.Play();
			return tweener;
		}

		/// <summary>
		/// Stops where the tween is.
		/// </summary>
		public void Stop()
		{
			isPlaying = false;
		}

		private void Apply(float t)
		{
			if (pingPong)
				t = 1f - Mathf.Abs(t * 2f - 1f);
			float e = Ease(easeType, t);

			if (tweenPosition)
				transform.localPosition = Vector3.LerpUnclamped(positionFrom, positionTo, e);
			if (tweenRotation)
				transform.localEulerAngles = Vector3.LerpUnclamped(rotationFrom, rotationTo, e);
			if (tweenScale)
				transform.localScale = Vector3.LerpUnclamped(scaleFrom, scaleTo, e);
			if (tweenColor && graphic)
				graphic.color = Color.LerpUnclamped(colorFrom, colorTo, e);
		}
	}
}
