/*
 * Gathers every ScheduleBase under this manager at Awake, inactive ones included, then checks each
 * enabled one every frame. On a session restart it clears their active flags without running end
 * hooks. Its admin panel draws each schedule's panel in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen {
	public class ScheduleManager : ManagerBase<ScheduleManager> {
		protected List<ScheduleBase> mScheduleList = new List<ScheduleBase>();

		public override bool hasAdminContent {
			get { return true; }
		}

		protected override void Awake() {
			base.Awake();

			// The list is filled only once, so schedules added as children later are not tracked.
			this.GetComponentsInChildren(true, this.mScheduleList);
		}

		public override void OnPostAwake() {
			base.OnPostAwake();
		}

		protected virtual void Update() {
			foreach (ScheduleBase each in this.mScheduleList) {
				if (each && each.enabled)
					each.CheckSchedule();
			}
		}

		public override IEnumerator _ProcessRestart_EndSession() {
			yield return base._ProcessRestart_EndSession();

			foreach (ScheduleBase each in this.mScheduleList) {
				if (each) each.Clear();
			}
		}

		public override void OnDrawAdmin() {
			base.OnDrawAdmin();

			UnityGUI.Label("====== Schedules ======");

			foreach (ScheduleBase each in this.mScheduleList) {
				if (each)
					each.DrawAdmin();
			}
		}
	}
}
