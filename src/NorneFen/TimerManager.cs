/*
 * Acts as the central ticker and clock keeper: each frame it updates every registered Timer that
 * is playing. Timers register and unregister through AddTimer and RemoveTimer, guarded by each
 * timer's addedToManager flag. On startup it runs two loops, one that periodically fetches the
 * time from setTimeURL to reinitialize Clock, and one that periodically sends clock info. The
 * fetch loop restarts on resume, on focus and on client type changes. Static methods combine named
 * time-scale factors into Time.timeScale, and the admin panel shows clock and timer state, with
 * editor buttons for testing the clock.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen.Network;

namespace NorneFen
{
	public class TimerManager : ManagerBase<TimerManager>
	{
		private struct TimeScale
		{
			public string scaleName;
			public float timeScale;

			public TimeScale( string scaleName, float timeScale )
			{
				this.scaleName = scaleName;
				this.timeScale = timeScale;
			}
		}

		/// <summary>
		/// Static, so named scales are shared by all instances; Time.timeScale is set to the
		/// product of all entries.
		/// </summary>
		private static List<TimeScale> mTimeScaleList = new List<TimeScale>();

		public bool calcClockWithDateTime;
		public bool systemTimeOnDummyClient = true;

		public string setTimeURL;
		public int setTimeMinutes = 10;

		public int sendClockInfoMinutes = 10;

		public string debugTimer;
		public int testYear;
		public int testMonth;
		public int testDay;
		public int testHour;
		public int testMinute;
		public int testSecond;

		private int mActiveTimerCount;

		private List<Timer> mTimerList = new List<Timer>();
		public List<TimeDisplayFormat> timeDisplayFormats = new List<TimeDisplayFormat>();

		private Coroutine mClockProcess;

		public long testTick;
		public string testResultTime;

		[EditorButton( "TickToTime" )]
		public bool tickToTime;

		public long testTickCountOffset;

		[EditorButton( "TestTickOffset" )]
		public bool testTickOffset;

		[EditorButton( "TestInitClock" )]
		public bool testInitClock;

		[EditorButton( "TestSetNow" )]
		public bool testSetNow;

		public override bool hasAdminContent
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// testTick is read as DateTime ticks, 100 ns units since year 1, and shown in local time.
		/// </summary>
		public void TickToTime()
		{
			testResultTime = 
				new DateTime( testTick ).ToLocalTime().ToString();
		}

		public void TestTickOffset()
		{
			Clock.SetTickCountOffset(testTickCountOffset);
		}

		public void TestInitClock()
		{
			// Reinitializes Clock with the current UTC time shifted randomly by up to ten seconds
			// either way.
			Clock.Init( DateTime.UtcNow.AddSeconds(UnityEngine.Random.Range(-10.0f, 10.0f)) );
		}

		public void TestSetNow()
		{
			// The test fields are read as local time and converted to UTC before Clock.Init.
			DateTime testTime = new DateTime( testYear, testMonth, testDay, testHour, testMinute, testSecond, DateTimeKind.Local ).ToUniversalTime();
			Clock.Init( testTime );
		}

		public override void OnPostAwake()
		{
			Clock.useDateTime = calcClockWithDateTime;
			mClockProcess = StartCoroutine( ProcessSetTime() );
			StartCoroutine( ProcessSendClockInfo() );

			base.OnPostAwake();
		}

		protected virtual void OnDestroy()
		{
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			calcClockWithDateTime = UnityGUI.Toggle( "Clock by DateTime", calcClockWithDateTime );
			Clock.useDateTime = calcClockWithDateTime;

			UnityGUI.Label( "---- Clock ----", string.Empty );

			UnityGUI.Label( "SyncClockUtc", Clock.syncClockUtcTime.ToString() );
			UnityGUI.Label( "UtcNow", Clock.UtcNow.ToString() );
			UnityGUI.Label( "LocalNow", Clock.Now.ToString() );
			UnityGUI.Label( "SystemToClock", Clock.systemToClock.ToString() );
			UnityGUI.Label( "MaxUtc", Clock.maxUtc.ToString() );

			UnityGUI.Label( "---- Tick ----", string.Empty );

			UnityGUI.Label( "System", Environment.TickCount.ToString() );
			UnityGUI.Label( "Clock", Clock.TickCount.ToString() );
			UnityGUI.Label( "Sync", Clock.syncTick.ToString() );
			UnityGUI.Label( "----------------------", string.Empty );

			UnityGUI.Label( "Timers (" + mActiveTimerCount + "/" + mTimerList.Count + ")", string.Empty );

			UnityGUI.Label( "Elased : " + PerfTimer.GetTimer("TimerManager").ToString(), string.Empty );

			UnityGUI.Label( "----------------------", string.Empty );

			for( int i = 0; i < mTimerList.Count; ++i )
			{
				UnityGUI.Label( mTimerList[ i ].ToString(), string.Empty );
			}
		}

		protected virtual void OnChangedClientType()
		{
			// On the dummy client type, the running fetch loop is left untouched.
			if( ManagerBase<NetworkManager>.instance.clientType == "Dummy" )
				return;

			if( mClockProcess != null )
			{
				StopCoroutine( mClockProcess );
			}

			mClockProcess = StartCoroutine( ProcessSetTime() );
		}

		public void AddTimer( Timer timer )
		{
			// If the flag is clear but the list already holds the timer, an error is logged and
			// the flag is set again, and no duplicate entry is added.
			if( timer.addedToManager )
				return;

			if( mTimerList.Contains( timer ) )
			{
				LogMon.LogError( "TimerManager.AddTimer() error : timer (" + timer.timerName + ") is already added !!!", null );
				timer.addedToManager = true;
				return;
			}

			mTimerList.Add( timer );

			timer.addedToManager = true;
		}

		public void RemoveTimer( Timer timer )
		{
			// Removing a timer that is not in the list still clears its flag.
			mTimerList.Remove( timer );

			timer.addedToManager = false;
		}

		protected virtual void Update()
		{
			mActiveTimerCount = 0;

			// Only playing timers are counted and updated; mActiveTimerCount is shown on the admin
			// panel.
			for( int i = 0; i < mTimerList.Count; ++i )
			{
				if( mTimerList[i].isPlaying )
				{
					mActiveTimerCount++;
					mTimerList[i].UpdateTime();
				}
			}
		}

		protected virtual void OnApplicationPause( bool pauseStatus )
		{
			// On resume, any running fetch loop is stopped and a new one started, so the time is
			// fetched at once rather than after the remaining wait.
			if( !pauseStatus )
			{
				if( mClockProcess != null )
				{
					StopCoroutine( mClockProcess );
				}

				mClockProcess = StartCoroutine( ProcessSetTime() );
			}
		}

		protected virtual void OnApplicationFocus( bool hasFocus )
		{
			if( hasFocus )
			{
				if( mClockProcess != null )
				{
					StopCoroutine( mClockProcess );
				}

				mClockProcess = StartCoroutine( ProcessSetTime() );
			}
		}

		IEnumerator ProcessSendClockInfo()
		{
			while( true )
			{
				yield return UnityUtil.WaitForSeconds( sendClockInfoMinutes * 60 );

				Clock.SendClockInfo();
			}
		}

		IEnumerator ProcessSetTime()
		{
			// With no URL the loop ends at once, and Clock keeps its current time.
			if( string.IsNullOrEmpty( setTimeURL ) )
				yield break;

			while( true )
			{
				using( WWW www = new WWW( setTimeURL ) )
				{
					yield return www;

					DateTime dateNowTime;

					// Quotes are stripped so that a JSON string response parses; a failed request
					// or unparsable text is ignored until the next round.
					if( string.IsNullOrEmpty( www.error ) && DateTime.TryParse( www.text.Replace( "\"",string.Empty ), out dateNowTime ) )
					{
						// A parsed time that carries an offset or zone comes back as Local and is
						// converted to UTC; an Unspecified time is passed on unchanged.
						if( dateNowTime.Kind == DateTimeKind.Local )
							dateNowTime = dateNowTime.ToUniversalTime();

						Clock.Init( dateNowTime );
					}
				}

				yield return UnityUtil.WaitForSeconds( setTimeMinutes * 60 );
			}
		}

		public static List<TimeDisplayFormat> GetTimeDisplayFormats()
		{
			return ( instance ? instance.timeDisplayFormats : null );
		}

		/// <summary>
		/// An empty formatName uses the first entry; otherwise the first entry with that name is
		/// used. If nothing matches, TimeSpan.ToString is returned.
		/// </summary>
		public virtual string ToString( TimeSpan timeSpan, string formatName = "" )
		{
			for( int i = 0; i < timeDisplayFormats.Count; ++i )
			{
				if( string.IsNullOrEmpty( formatName ) || timeDisplayFormats[i].formatName == formatName )
					return timeDisplayFormats[i].ToString( timeSpan );
			}

			return timeSpan.ToString();
		}

		public static void SetTimeScale( string scaleName, float timeScale )
		{
			if( AppManager.debugMode )
				LogMon.Log( "TimerManager.SetTimeScale() : ScaleName(" + scaleName + "), TimeScale(" + timeScale, null );

			float totalTimeScale = 1.0f;

			bool hasScale = false;

			// The product is recomputed over every entry while the named entry is replaced.
			// Example: with pause 0.5 and slow 0.8, SetTimeScale("slow", 2) gives 0.5×2 = 1.0.
			for( int i = 0; i < mTimeScaleList.Count; ++i )
			{
				if( mTimeScaleList[i].scaleName == scaleName )
				{
					hasScale = true;

					mTimeScaleList[i] = new TimeScale( scaleName, timeScale );
				}

				totalTimeScale *= mTimeScaleList[i].timeScale;
			}

			if( !hasScale )
			{
				mTimeScaleList.Add( new TimeScale( scaleName, timeScale ) );

				totalTimeScale *= timeScale;
			}

			Time.timeScale	= totalTimeScale;
		}

		public static void RemoveTimeScale( string scaleName )
		{
			if( AppManager.debugMode )
				LogMon.Log( "TimerManager.RemoveTimeScale() : ScaleName(" + scaleName + ")", null );

			float totalTimeScale = 1.0f;

			for( int i = 0; i < mTimeScaleList.Count; ++i )
			{
				if( mTimeScaleList[i].scaleName == scaleName )
				{
					// Stepping i back keeps the index on the element that shifted into the removed
					// slot.
					mTimeScaleList.RemoveAt( i-- );
				}
				else
					totalTimeScale *= mTimeScaleList[i].timeScale;
			}

			Time.timeScale	= totalTimeScale;
		}

		public static void ClearTimeScale()
		{
			if( AppManager.debugMode )
				LogMon.Log( "TimerManager.ClearTimeScale()", null );

			mTimeScaleList.Clear();

			Time.timeScale	= 1.0f;
		}
	}
}
