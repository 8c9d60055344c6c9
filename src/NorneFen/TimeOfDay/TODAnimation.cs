/*
 * Drives a named animation clip as a day-long cycle: each LateUpdate sets the clip's normalized
 * time to the fraction of the local day elapsed on Clock.Now, so the clip's end lines up with
 * midnight. forcedTime overrides that fraction when useForcedTime is set.
 */
using UnityEngine;
using NorneFen;

namespace NorneFen.TimeOfDay
{
	public class TODAnimation : MonoBehaviour
	{
		public Animation animation;
		public string animName;

		public bool useForcedTime;
		[Range( 0.0f, 1.0f )]
		public float forcedTime = 0.0f;

		protected virtual void Awake()
		{
			if( animation )
			{
				animation.wrapMode = WrapMode.ClampForever;
				animation.Play( animName );
			}
		}

		protected virtual void LateUpdate()
		{
			if( !animation )
				return;

			AnimationState animState = animation[animName];

			double millisec		= (Clock.Now - Clock.Now.Date).TotalMilliseconds;
			float playTimeScale	= animState.length / 86400.0f;

			if( animState.speed != playTimeScale )
				animState.speed = playTimeScale;

			// Example: 18:00 is 64,800,000 ms into the day, giving 0.75.
			animState.normalizedTime = (float)( millisec / 86400000.0 );

			if( useForcedTime )
				animState.normalizedTime = forcedTime;
		}
	}
}
