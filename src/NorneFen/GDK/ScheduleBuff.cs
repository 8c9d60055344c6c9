/*
 * While a schedule runs, clones of one buff are applied, for the time left in the schedule, to
 * each Buffs set a subclass selects, and they are removed when the schedule ends. Applied clone
 * ids are tracked, and the global deactivation event drops an id when its buff ends earlier.
 */
using NorneFen.Util;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen.GDK
{
	abstract public class ScheduleBuff : ScheduleBase
	{
		public BuffBase buff;

		/// <summary>
		/// Seconds left until the period ends, clamped at 0, and 0 when there are no time periods.
		/// </summary>
		public float duration { get { return !timePeriods ? 0 : Mathf.Max(0, (float)timePeriods.leftEndTime.TotalSeconds); } }

		private List<System.Guid> mActiveBuffList = new List<System.Guid>();

		virtual protected void Awake()
		{
			BuffExtension.onDeactivatedBuff.Add(OnDeactivatedBuff);
		}

		virtual protected void OnDestroy()
		{
			BuffExtension.onDeactivatedBuff.Remove(OnDeactivatedBuff);
		}

		protected override void OnBeginSchedule()
		{
			base.OnBeginSchedule();
			if (!buff)
				return;

			var findBuffs = ObjectPoolManager.NewList<Buffs>();
			var duration = this.duration;
			if (duration <= 0)
			{
				LogMon.LogError("ScheduleBuff.OnBeginSchedule() error : Schedule (" + scheduleId + " / " + scheduleName + "), duration (" + duration + ") is invalid !!!");
				return;
			}

			FindBuffsToApply(findBuffs);

			foreach (var i in findBuffs)
			{
				var newBuff = buff.AffectsCloneTo(i, duration);
				if (!newBuff)
					continue;
				// Clones with an empty id are not tracked, so OnEndSchedule would not remove them.
				if (newBuff.buffId == System.Guid.Empty)
				{
					LogMon.LogError("ScheduleBuff.OnBeginSchedule() error : Buff (" + scheduleName + "), AffectedBuff.buffId is Empty !!!");
					continue;
				}
				mActiveBuffList.Add(newBuff.buffId);
			}
			ObjectPoolManager.ReturnList(findBuffs);
		}

		protected abstract void FindBuffsToApply(List<Buffs> buffsList);

		protected override void OnEndSchedule()
		{
			base.OnEndSchedule();

			// Iterates a copy, since removing a buff can lead to OnDeactivatedBuff editing
			// mActiveBuffList while it is enumerated.
			var buffIdList = ObjectPoolManager.NewList<System.Guid>();
			foreach (var i in mActiveBuffList)
				buffIdList.Add(i);

			foreach (var i in buffIdList)
			{
				var cancellableBuff = BuffExtension.GetBuff(i);
				if (cancellableBuff == null)
				{
					LogMon.LogError("ScheduleBuff.OnEndSchedule() error : Buff (" + scheduleName + "), can't find Buff (" + i + ") !!!");
					continue;
				}
				BuffExtension.RemoveFromBuffs(cancellableBuff);
			}
			ObjectPoolManager.ReturnList(buffIdList);
		}

		virtual protected void OnDeactivatedBuff(IBuff buff)
		{
			mActiveBuffList.Remove(buff.buffId);
		}
	}
}
