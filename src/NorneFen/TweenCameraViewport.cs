/*
 * Eases a camera's viewport rect from sourceRect to targetRect over duration seconds, using the
 * selected easing function. Play stops any running tween by name and starts a new one. It uses
 * unscaled time, so the tween still runs when Time.timeScale is zero.
 */
using UnityEngine;
using System.Collections;

namespace NorneFen {
	[AddComponentMenu("NorneFen/NorneFen.TweenCameraViewport")]
	public class TweenCameraViewport : MonoBehaviour {


		public Camera camera;
		public Rect sourceRect;
		public Rect targetRect;
		public bool playOnAwake = false;
		[EditorButton("Play")]
		public bool play = false;
		public float duration = 1.0f;
		public Tweener.EaseType easeType = Tweener.EaseType.easeInOutQuad;

		protected virtual void Awake() {
			if (playOnAwake) {
				this.Play();
			}
		}

		public void Play() {
			StopCoroutine("ProcessPlay");
			StartCoroutine("ProcessPlay");
		}

		protected virtual IEnumerator ProcessPlay() {
			if (!camera) {
				yield break;
			}
			var elapsed = 0f;
			var ease = Tweener.GetEasingFunction(this.easeType);

			camera.rect = sourceRect;
			// The source rect holds for one frame before easing starts. For a duration of 2 and an
			// elapsed time of 0.5, alpha is 0.25. A duration of zero or less skips the loop and
			// goes straight to the target.
			while(elapsed < duration) {
				yield return null;
				elapsed += Time.unscaledDeltaTime;
				float alpha = Mathf.Min(1.0f, elapsed / duration);
				if (camera) {
					camera.rect = new Rect(
						ease(sourceRect.x, targetRect.x, alpha),
						ease(sourceRect.y, targetRect.y, alpha),
						ease(sourceRect.width, targetRect.width, alpha),
						ease(sourceRect.height, targetRect.height, alpha)
					);
				}
				
			}
			// The final assignment sets the target exactly, even if rounding in the last eased
			// frame left it slightly off.
			camera.rect = targetRect;
		}
	}
}
