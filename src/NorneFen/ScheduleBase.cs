/*
 * Data container for a named schedule that becomes active or inactive as its TimePeriods reports
 * being in or out of period. ScheduleManager polls CheckSchedule each frame, which calls
 * BeginSchedule or EndSchedule on transitions. Those methods set isInSchedule and run the
 * overridable hooks. DrawAdmin draws a collapsible panel that can freeze polling and force a begin
 * or an end.
 */
using System;
using UnityEngine;

namespace NorneFen {
	public class ScheduleBase : DataContainer {
		[Guid]
		public string scheduleId = Guid.NewGuid().ToString();
		[Localization]
		[DataObservable]
		public string scheduleName = string.Empty;

		public TimePeriods timePeriods;

		public bool isInSchedule { get; private set; }

		public bool adminNoUpdate { get; private set; }

		protected virtual void OnBeginSchedule() {
		}

		protected virtual void OnEndSchedule() {
		}

		public void BeginSchedule() {
			this.isInSchedule = true;
			this.OnBeginSchedule();
		}

		/// <summary>
		/// Drops the active flag without running OnEndSchedule, so the next in-period check begins
		/// the schedule again.
		/// </summary>
		public void Clear() {
			this.isInSchedule = false;
		}

		public void EndSchedule() {
			this.isInSchedule = false;
			this.OnEndSchedule();
		}

		public void CheckSchedule() {
			// TimePeriods is essential
			if (!this.timePeriods) return;

			// on admin not update
			if (this.adminNoUpdate) return;

			bool inPeriod = this.timePeriods.isInPeriod;

			if (!this.isInSchedule) {
				if (inPeriod) {
					this.BeginSchedule();
				}
			}
			else {
				if (!inPeriod) {
					this.EndSchedule();
				}

				// Once the schedule has been active, a start time of DateTime.MaxValue disables
				// this component, which stops ScheduleManager from polling it.
				if (this.timePeriods.startTimeUtc == DateTime.MaxValue) {
					this.enabled = false;
				}
			}
		}

		public virtual void DrawAdmin() {
			UnityGUI.Label("------ " + this.scheduleName + " ------");

			if (this.mOpenedAdmin) {
				if (UnityGUI.Button("Close"))
					this.mOpenedAdmin = false;
			}
			else {
				if (UnityGUI.Button("Open"))
					this.mOpenedAdmin = true;
			}

			if (!this.mOpenedAdmin) return;

			// The indent is raised only after the early return, so it stays balanced with the
			// decrement at the end.
			UnityGUI.indentLevel++;

			if (this.timePeriods) {
				UnityGUI.Label("StartTime", this.timePeriods.startTimeLocal.ToString());
				UnityGUI.Label("EndTime", this.timePeriods.endTimeLocal.ToString());
			}

			// admin no update
			this.adminNoUpdate = UnityGUI.Toggle("Admin NoUpdate", this.adminNoUpdate);

			// end schedule mannually
			if (this.isInSchedule && UnityGUI.Button("End"))
				this.EndSchedule();
			// begin schedule mannually
			else if (!this.isInSchedule && UnityGUI.Button("Begin"))
				this.BeginSchedule();

			UnityGUI.indentLevel--;
		}

		bool mOpenedAdmin = false;
	}
}
