using System.Collections;
using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Event dialog whose event is an Animation: it plays from the start and the dialog closes
	/// when it stops.
	/// </summary>
	public class DlgEventAnimation : DlgEvent
	{
		public Animation eventAnimation;

		protected override IEnumerator ProcessPlayEvent()
		{
			if (!eventAnimation)
			{
				yield return base.ProcessPlayEvent();
				yield break;
			}

			eventAnimation.Rewind();
			eventAnimation.Play();

			while (eventAnimation && eventAnimation.isPlaying)
				yield return null;
		}
	}
}
