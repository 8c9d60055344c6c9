/*
 * A signal has an observable type, text, sprite and timer and is listed in Signals containers. A
 * container exposes a single observable Signals.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.GDK
{
	public interface ISignal : IDataContainer
	{
		bool displaySignal { get; }

		[DataObservable]
		string signalType { get; }
        
		[DataObservable]
		string signalText { get; }
		
		[DataObservable]
		Sprite signalSprite { get; }
		
		[DataObservable]
		Timer signalTimer { get; }

		/// <summary>
		/// Paired with signalTimer, in the same way IBuff pairs inverseBuffTimer with buffTimer.
		/// </summary>
		bool inverseSignalTimer { get; }
		
		List<Signals> signalContainers { get; }
		
		void OnClickSignal();
	}
	
	public interface ISignalsContainer : IDataContainer
	{
		[DataObservable]
		Signals signals { get; }
	}
}
