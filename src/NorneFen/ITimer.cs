/*
 * Holds timers in two shapes that both implement ITimerContainer. TimerQueue runs its timers one
 * at a time in list order, while Timers keys independent timers by name. In TimerQueue only the
 * head timer is active; UpdateTime pops an ended head, unregisters it from TimerManager and
 * activates the next one, and announces each head change through the "topTimer" data update.
 * Timers relays play and complete events and marks its template instance dirty. Its serialization
 * callbacks write only a filtered subset of its timers and merge incoming timers into the live
 * set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using NorneFen;

namespace NorneFen
{
	[Serializable]
	[JsonObject( MemberSerialization.OptIn )]
	public class TimerQueue : IDataContainer, ITimerContainer
	{
		/// <summary>
		/// Handed to each timer's Setup as the timer is added to the queue.
		/// </summary>
		public ITimerSetter setter;

		[JsonProperty]
		public List<Timer> timerList = new List<Timer>();		// Network Data

		// Timer Container
#region ITimerContainer
		private float mTimeScale = 1.0f;

		/// <summary>
		/// When false, UpdateTime does nothing, so the head timer is neither popped nor activated.
		/// </summary>
		[JsonProperty]
		[NonSerialized]
		public bool isActive = true;

		[JsonProperty]
		public float timeScale
		{
			get { return mTimeScale; }
			// Only the head timer is updated here; waiting timers pick up the scale when
			// UpdateTime activates them.
			set
			{
				mTimeScale = value;

				if( topTimer != null )
					topTimer.timeScale = timeScale;
			}
		}

		[DataObservable]
		public Timer topTimer
		{
			get { return ( timerList.Count == 0 ? null : timerList[ 0 ] ); }
		}

		public EventDelegates1<Timer> onPlayTimer			= new EventDelegates1<Timer>();
		public EventDelegates1<Timer> onCompleteTimer		= new EventDelegates1<Timer>();
#endregion

		public ITemplateInstanceBase templateInstance;

		/// <summary>
		/// The container counts as valid unless its template instance is still loading data; with
		/// no template instance it is always valid.
		/// </summary>
		bool ITimerContainer.timerValid
		{
			get { return ( templateInstance == null || 
						  !TemplateInstanceExtension.IsLoadingData( templateInstance ) ); }
		}

		void ITimerContainer.OnPlayTimer( Timer timer )
		{
			onPlayTimer.Invoke( timer );
		}

		void ITimerContainer.OnCompleteTimer( Timer timer )
		{
			onCompleteTimer.Invoke( timer );
		}

		public void UpdateTime()
		{
			if( !isActive )
				return;

			Timer topTimer = this.topTimer;

			if( topTimer == null )
				return;

			// An ended head is removed before the next head is read, so at most one timer is
			// popped per call; a second ended timer waits for the next call.
			if( topTimer.isEnded )
			{
				timerList.RemoveAt( 0 );

				if( TimerManager.instance )
					TimerManager.instance.RemoveTimer( topTimer );

				DataContainerExtension.UpdateData( this, "topTimer", this.topTimer );

				topTimer = this.topTimer;
			}

			// The queue's current scale is copied at activation, so a waiting timer runs at the
			// scale in force now. For example, if the scale is set to 2 while B waits behind A, B
			// starts at 2 when A ends.
			if( topTimer != null && !topTimer.isActive )
			{
				topTimer.timeScale = this.timeScale;
				topTimer.isActive = true;
			}
		}

		public Timer AddTimer( Timer timer )
		{
			return AddTimer( timer, false );
		}

		public Timer AddTimer( Timer timer, bool addToHead )
		{
			if( timer == null )
			{
				LogMon.LogError( "TimerQueue.AddTimer() error : no timer !!!", null );
				return null;
			}

			timer.container		= this;
			timer.Setup( setter );

			timer.timeScale	= timeScale;

			// Adding to the head pauses the current head and puts the new timer in front; the
			// paused timer resumes only when UpdateTime finds it at the head again.
			if( addToHead )
			{
				if( topTimer != null )
					topTimer.isActive = false;

				timerList.Insert( 0, timer );
				timer.isActive = isActive;
			}
			else
			{
				timerList.Add( timer );

				// An appended timer starts only if the list was empty before; otherwise it waits
				// inactive.
				timer.isActive = (timerList.Count == 1);
			}

			// The topTimer update is sent only when the head actually changed.
			if( timerList.Count == 1 || addToHead )
				DataContainerExtension.UpdateData( this, "topTimer", topTimer );

			return timer;
		}

		public void RemoveTimer( Timer timer )
		{
			RemoveTimer( timer, true );
		}

		public void RemoveTimer( Timer timer, bool destroy )
		{
			// Removing the head does not activate the next timer; the next UpdateTime does that.
			timerList.Remove( timer );

			if( destroy )
			{
				// With destroy true, TimerManager.instance must exist.
				TimerManager.instance.RemoveTimer( timer );
			}

			DataContainerExtension.UpdateData( this, "topTimer", topTimer );
		}

		public void ClearTimers()
		{
			ClearTimers( true );
		}

		public void ClearTimers( bool destroy )
		{
			if( destroy )
			{
				foreach( Timer timer in timerList )
					TimerManager.instance.RemoveTimer( timer );
			}

			timerList.Clear();

			DataContainerExtension.UpdateData( this, "topTimer", topTimer );
		}

		public Timer GetTimer( string timerName )
		{
			foreach( Timer timer in timerList )
			{
				if( timer == null )
					continue;

				// Returns the first timer in queue order whose name matches ordinally, or null if
				// none does.
				if( Util.Generic.EqualsOrdinal( timer.timerName, timerName ) )
					return timer;
			}

			return null;
		}
	}

	[Serializable]
	[JsonObject( MemberSerialization.OptIn )]
	public class Timers : IDataContainer, ITimerContainer
	{
		private Dictionary<string, Timer> mTimerDict			= new Dictionary<string, Timer>();
		private Dictionary<string, Timer> mSerialTimerDict		= new Dictionary<string, Timer>();
		private List<Timer> mTimerList							= new List<Timer>();

		public ITemplateInstanceBase templateInstance;

		private bool mIsSerializaing					= false;
		/// <summary>
		/// While a serialization callback is running, reads return the filtered serial dictionary
		/// instead of the live one, and writes always go to the serial dictionary. Deserialized
		/// data therefore lands there until OnDeserialized merges it.
		/// </summary>
		[JsonProperty]
		private Dictionary<string, Timer> timerDict
		{
			get { return ( mIsSerializaing ? mSerialTimerDict : mTimerDict ); }
			set { mSerialTimerDict = value; }
		}

		public List<Timer> allTimers
		{
			get { return mTimerList; }
		}

		public bool timerValid		{ get; set; }

#region ITimerContainer
		public EventDelegates1<Timers> onChangedTimers		= new EventDelegates1<Timers>();

		public EventDelegates1<Timer> onPlayTimer			= new EventDelegates1<Timer>();
		public EventDelegates1<Timer> onCompleteTimer		= new EventDelegates1<Timer>();

		void ITimerContainer.OnPlayTimer( Timer timer )
		{
			onPlayTimer.Invoke( timer );

			// A dirtyDelay of float.MaxValue means this timer never marks the template instance
			// dirty; any other value is passed on as the delay.
			if( templateInstance != null && timer.dirtyDelay != float.MaxValue )
				NetworkDataContainerExtension.MakeDirty( templateInstance, timer.dirtyDelay, false, new string[0] );
		}

		void ITimerContainer.OnCompleteTimer( Timer timer )
		{
			onCompleteTimer.Invoke( timer );

			if( templateInstance != null && timer.dirtyDelay != float.MaxValue )
				NetworkDataContainerExtension.MakeDirty( templateInstance, timer.dirtyDelay, false, new string[0] );
		}
#endregion

		public Timer AddTimer( string timerName )
		{
			Timer timer;

			// Adding an existing name returns the existing timer unchanged and does not raise
			// onChangedTimers.
			if( mTimerDict.TryGetValue( timerName, out timer ) )
				return timer;

			timer = new Timer( timerName );
			timer.container	= this;

			mTimerDict.Add( timerName, timer );
			mTimerList.Add( timer );
			onChangedTimers.Invoke( this );

			return timer;
		}

		public bool RemoveTimer( string timerName )
		{
			Timer timer;

			if( !mTimerDict.TryGetValue( timerName, out timer ) )
				return false;

			mTimerDict.Remove( timerName );
			mTimerList.Remove( timer );

			if( TimerManager.instance )
				TimerManager.instance.RemoveTimer( timer );

			onChangedTimers.Invoke( this );

			return true;
		}

		public Timer GetTimer( string timerName )
		{
			Timer timer;

			if( mTimerDict.TryGetValue( timerName, out timer ) )
				return timer;
			else
				return null;
		}

		public void CompleteAll()
		{
			for( int i = 0; i < allTimers.Count; ++i )
			{
				allTimers[i].Complete();
			}
		}

		/// <summary>
		/// When no TimerManager exists, nothing is cleared; the timers stay in both collections
		/// either way.
		/// </summary>
		public void Clear()
		{
			if( TimerManager.instance )
			{
				for( int i = 0; i < allTimers.Count; ++i )
				{
					allTimers[i].Clear();
				}
			}
		}

		[OnSerializing()]
		public void OnSerializing( StreamingContext context )
		{
			mIsSerializaing	= true;

			mSerialTimerDict.Clear();

			// Only forced timers, or active timers with a finite dirtyDelay, are written. For
			// example, an inactive timer with dirtyDelay 5 is left out unless forceSerialize is
			// set.
			for( int i = 0; i < mTimerList.Count; ++i )
			{
				if( mTimerList[i].forceSerialize )
				{
					mSerialTimerDict.Add( mTimerList[i].timerName, mTimerList[i] );
				}
				else if( mTimerList[i].isActive && mTimerList[i].dirtyDelay != float.MaxValue )
				{
					mSerialTimerDict.Add( mTimerList[i].timerName, mTimerList[i] );
				}
			}
		}

		[OnSerialized()]
		public void OnSerialized( StreamingContext context )
		{
			mIsSerializaing = false;

			mSerialTimerDict.Clear();
		}

		[OnDeserializing()]
		public void OnDeserializing( StreamingContext context )
		{
			mIsSerializaing = true;

			mSerialTimerDict.Clear();
		}

		[OnDeserialized()]
		public void OnDeserialized( StreamingContext context )
		{
			mIsSerializaing = false;

			foreach( KeyValuePair<string, Timer> kvp in mSerialTimerDict )
			{
				Timer oldTimer;

				// A name not yet present gets the incoming timer registered and added. A name
				// already present copies the incoming state into the existing timer, so existing
				// references to it stay valid.
				if( !mTimerDict.TryGetValue( kvp.Key, out oldTimer ) )
				{
					kvp.Value.container = this;
					kvp.Value.timerName = kvp.Key;

					TimerManager.instance.AddTimer( kvp.Value );

					mTimerDict.Add( kvp.Key, kvp.Value );
					mTimerList.Add( kvp.Value );

					// Restores the deserialized active state through the isActive property.
					kvp.Value.isActive = kvp.Value._isActive;
				}
				else
				{
					oldTimer.SetupFrom( kvp.Value );
				}
			}

			mSerialTimerDict.Clear();

			// Every live timer is handed to TimerManager again; AddTimer skips timers already
			// flagged as added.
			for( int i = 0; i < mTimerList.Count; ++i )
				TimerManager.instance.AddTimer( mTimerList[i] );

			onChangedTimers.Invoke( this );
		}
	}
}
