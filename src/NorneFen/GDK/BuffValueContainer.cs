/*
 * Buffs that hold a value container are cloned with values copied from a source container, then
 * given a timer name and exclusive tag. AffectsCloneTo also applies the clone to a Buffs set.
 */
using UnityEngine;

namespace NorneFen.GDK
{
	public abstract class BuffValueContainer : BuffBase
	{
		public abstract IValueContainerBase valueContainer { get; }

		virtual public BuffValueContainer Clone(IValueContainerBase sourceFactor, string timerName, string exclusiveTag, float duration)
		{
			var clone = Clone(duration) as BuffValueContainer;
			clone.valueContainer.ApplyValues(sourceFactor, true);
			clone.exclusiveBuffTag = exclusiveTag;
			clone.buffTimer.timerName = timerName;
			return clone;
		}

		public BuffValueContainer AffectsCloneTo(IValueContainerBase sourceFactor, Buffs buffs, string timerName, string exclusiveTag, float duration)
		{
			var newBuff = Clone(sourceFactor, timerName, exclusiveTag, duration);
			if (!newBuff)
				return null;
			// Null means either the clone or the apply step failed.
			if (!newBuff.AffectsTo(buffs))
				return null;
			return newBuff;
		}
	}
}
