/*
 * Turns its Toggler on only when AppManager's platform appears in platformList; an empty list
 * keeps it off. The check runs once on initialization in play mode and again whenever
 * RefreshToggler is called.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen
{
	public class PlatformToggler : Toggler
	{
		public List<RuntimePlatform> platformList = new List<RuntimePlatform>();

		protected override void OnInitialize()
		{
			if( !Application.isPlaying )
				return;

			RefreshToggler();
		}

		public void RefreshToggler()
		{
			RuntimePlatform	platform = AppManager.platform;

			bool enabled = false;

			if( _debug )
				LogMon.Log( "PlatformToggler.RefreshToggler() : Platform (" + platform.ToString() + ")", this );

			foreach( RuntimePlatform targetPlatform in platformList )
			{
				if( targetPlatform == platform )
				{
					enabled = true;
					break;
				}
			}

			Toggle( enabled );
		}
	}
}
