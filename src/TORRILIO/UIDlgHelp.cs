/*
 * Help dialog with a tab control that drives the global _Flicker shader value each frame from
 * unscaled time.
 */
using UnityEngine;
using NorneFen;
using NorneFen.UI;

namespace TORRILIO
{
	public class UIDlgHelp : DlgEvent
	{
		public ToggleTabs toggleTabs;
		public float flickerScale = 5.0f;

		protected virtual void Update()
		{
			Shader.SetGlobalFloat("_Flicker", Mathf.Sin(Time.unscaledTime * this.flickerScale));
		}
	}
}
