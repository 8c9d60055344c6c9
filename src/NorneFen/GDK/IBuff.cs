/*
 * A signal and timer container with a Guid, a timer, a tag and a Buffs list, notified through
 * OnAdded and OnRemoved.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
	public interface IBuff : ISignal, ITimerContainer
	{
		Guid buffId { get; set; }

		[DataObservable]
		Timer buffTimer { get; }
		bool inverseBuffTimer { get; }
		string exclusiveBuffTag { get; }

		List<Buffs> buffContainers { get; }
		void OnAdded(Buffs buffs);
		void OnRemoved(Buffs buffs);
	}
}
