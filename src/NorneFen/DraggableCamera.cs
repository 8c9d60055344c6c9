using UnityEngine;

namespace NorneFen
{
	/// <summary>
	/// Moves its camera by pointer drags that DragCamera passes on, on the axes scrollType allows,
	/// keeps moving after release with fading momentum, and keeps the camera's view inside bounds.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class DraggableCamera : MonoBehaviour
	{
		public enum ScrollType
		{
			Horizontal,
			Vertical,
			Free,
		}

		public ScrollType scrollType = ScrollType.Free;
		/// <summary>
		/// World bounds the view of the camera stays inside.
		/// </summary>
		public Bounds bounds;
		/// <summary>
		/// How fast the momentum fades after release, per second.
		/// </summary>
		public float momentumDamping = 9f;
		/// <summary>
		/// How fast the camera springs back inside bounds after release, per second.
		/// </summary>
		public float springStrength = 13f;

		/// <summary>
		/// While true the camera neither takes input nor moves.
		/// </summary>
		public bool isPaused;
		/// <summary>
		/// While true drags are ignored.
		/// </summary>
		public bool ignoreInput;

		private Camera mCamera;
		private Vector3 mVelocity;
		private bool mPressed;
		private bool mSpring;

		public Camera cachedCamera
		{
			get
			{
				if (!mCamera)
					mCamera = GetComponent<Camera>();
				return mCamera;
			}
		}

		#region UGUI Event Functions
		protected virtual void Update()
		{
			if (isPaused || mPressed)
				return;

			float deltaTime = Time.unscaledDeltaTime;
			if (mVelocity != Vector3.zero)
			{
				transform.position += mVelocity * deltaTime;
				mVelocity *= Mathf.Exp(-momentumDamping * deltaTime);
				if (mVelocity.sqrMagnitude < 0.0001f)
					mVelocity = Vector3.zero;
				mSpring = true;
			}

			if (mSpring)
			{
				Vector3 offset = CalcConstrainOffset();
				if (offset.sqrMagnitude < 0.000001f)
				{
					mSpring = mVelocity != Vector3.zero;
				}
				else
				{
					// Running against the bounds stops the momentum on that axis.
					if (offset.x != 0f) mVelocity.x = 0f;
					if (offset.y != 0f) mVelocity.y = 0f;
					transform.position += offset * (1f - Mathf.Exp(-springStrength * deltaTime));
				}
			}
		}
		#endregion

		/// <summary>
		/// A press stops the camera; the release lets its momentum and the bounds act.
		/// </summary>
		public void Press(bool pressed)
		{
			if (isPaused || ignoreInput)
				return;

			mPressed = pressed;
			if (pressed)
			{
				Stop();
			}
			else
			{
				mSpring = true;
			}
		}

		/// <summary>
		/// Moves the camera against a pointer movement of delta screen pixels, so the view follows
		/// the pointer.
		/// </summary>
		public void Drag(Vector2 delta)
		{
			if (isPaused || ignoreInput || !cachedCamera)
				return;

			Vector3 move = cachedCamera.ScreenToWorldPoint(Vector3.zero) - cachedCamera.ScreenToWorldPoint(new Vector3(delta.x, delta.y, 0f));
			if (scrollType == ScrollType.Horizontal)
				move.y = 0f;
			else if (scrollType == ScrollType.Vertical)
				move.x = 0f;
			move.z = 0f;

			transform.position += move;

			float deltaTime = Time.unscaledDeltaTime;
			if (deltaTime > 0f)
				mVelocity = Vector3.Lerp(mVelocity, move / deltaTime, 0.5f);
		}

		/// <summary>
		/// Ends the momentum and the spring back.
		/// </summary>
		public void Stop()
		{
			mVelocity = Vector3.zero;
			mSpring = false;
		}

		/// <summary>
		/// Brings the view inside bounds, at once or by springing there over the next frames.
		/// Returns whether the view was outside.
		/// </summary>
		public bool ConstrainToBounds(bool immediate)
		{
			Vector3 offset = CalcConstrainOffset();
			if (offset.sqrMagnitude < 0.000001f)
				return false;

			if (immediate)
			{
				transform.position += offset;
				Stop();
			}
			else
			{
				mSpring = true;
			}
			return true;
		}

		/// <summary>
		/// The move that puts the orthographic view inside bounds; a view larger than bounds on an
		/// axis is centred on it.
		/// </summary>
		protected Vector3 CalcConstrainOffset()
		{
			if (!cachedCamera)
				return Vector3.zero;

			Vector3 position = transform.position;
			Vector2 extents = new Vector2(cachedCamera.orthographicSize * cachedCamera.aspect, cachedCamera.orthographicSize);
			Vector3 offset = Vector3.zero;
			offset.x = CalcAxisOffset(position.x, extents.x, bounds.min.x, bounds.max.x);
			offset.y = CalcAxisOffset(position.y, extents.y, bounds.min.y, bounds.max.y);
			return offset;
		}

		private static float CalcAxisOffset(float center, float extent, float min, float max)
		{
			if (extent * 2f >= max - min)
				return (min + max) * 0.5f - center;
			if (center - extent < min)
				return min - (center - extent);
			if (center + extent > max)
				return max - (center + extent);
			return 0f;
		}
	}
}
