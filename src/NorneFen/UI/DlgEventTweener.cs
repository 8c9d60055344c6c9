using System.Collections;
using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Event dialog whose event is a set of Tweeners: they all play and the dialog closes when the
	/// last ends.
	/// </summary>
	public class DlgEventTweener : DlgEvent
	{
		public Tweener[] eventTweeners = new Tweener[0];

		protected override IEnumerator ProcessPlayEvent()
		{
			if (eventTweeners.Length == 0)
			{
				yield return base.ProcessPlayEvent();
				yield break;
			}

			for (int i = 0; i < eventTweeners.Length; i++)
			{
				if (eventTweeners[i])
					eventTweeners[i].Play();
			}

			bool playing = true;
			while (playing)
			{
				yield return null;

				playing = false;
				for (int i = 0; i < eventTweeners.Length; i++)
				{
					if (eventTweeners[i] && eventTweeners[i].isPlaying)
						playing = true;
				}
			}
		}
	}
}
