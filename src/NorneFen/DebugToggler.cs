/*
 * Enables or disables its Toggler from a bit mask of conditions: editor or player, Unity debug or
 * release build, and the app's own debug flag. RefreshToggler tests these as an if/else chain, so
 * any one set bit whose condition holds turns it on. When DebugMode or ReleaseMode is in the mask,
 * it subscribes to AppManager's debug-change event and re-evaluates whenever that flag changes.
 */
using UnityEngine;

namespace NorneFen
{
	public class DebugToggler : Toggler
	{
		[System.Flags]
		public enum ShowFlag
		{
			UnityDebug		= 1 << 0,
			UnityRelease	= 1 << 1,
			Editor			= 1 << 2,
			Player			= 1 << 3,
			DebugMode		= 1 << 4,
			ReleaseMode		= 1 << 5,
		}

		[EnumMask( typeof( ShowFlag ) )]
		public ShowFlag showFlag = ShowFlag.UnityDebug | ShowFlag.Editor | ShowFlag.DebugMode;

		protected override void OnInitialize()
		{
			// Outside play mode nothing is subscribed or toggled, so the object keeps its
			// edit-time state.
			if( !Application.isPlaying )
				return;

			if( ( showFlag & ShowFlag.DebugMode ) != 0 || ( showFlag & ShowFlag.ReleaseMode ) != 0 )
				AppManager.onChangeDebug.Add( OnChangeDebugManager );

			RefreshToggler();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			AppManager.onChangeDebug.Remove( OnChangeDebugManager );
		}

		public void RefreshToggler()
		{
			bool enabled = false;

			if( Application.isEditor && ( showFlag & ShowFlag.Editor ) != 0 )
			{
				enabled = true;
			}
			else if( !Application.isEditor && ( showFlag & ShowFlag.Player ) != 0 )
			{
				enabled = true;
			}
			else if( Debug.isDebugBuild && ( showFlag & ShowFlag.UnityDebug ) != 0 )
			{
				enabled = true;
			}
			else if( !Debug.isDebugBuild && ( showFlag & ShowFlag.UnityRelease ) != 0 )
			{
				enabled = true;
			}
			else if( AppManager.debugMode && ( showFlag & ShowFlag.DebugMode ) != 0 )
			{
				enabled = true;
			}
			else if( !AppManager.debugMode && ( showFlag & ShowFlag.ReleaseMode ) != 0 )
			{
				enabled = true;
			}
			else
				enabled = false;

			Toggle( enabled );
		}

		protected virtual void OnChangeDebugManager()
		{
			RefreshToggler();
		}
	}
}
