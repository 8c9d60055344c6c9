/*
 * A Toggler whose own state is derived from the other Toggler components on the same GameObject:
 * AND needs all of them on, OR needs at least one on. It collects these components, excluding
 * itself, and becomes their controller. Whenever a member toggles, the group recomputes and
 * toggles itself, then returns true so the member applies nothing of its own. In edit mode the
 * list is rebuilt every frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace NorneFen {
	[ExecuteInEditMode]
	public class TogglerGroup : Toggler, IToggleController {
		#region declare
		public enum TogglerOperation {
			AND, // 모든 토글러가 온 상태 일때
			OR, // 하나라도 온 상태 일때
			/// <summary>
			/// Max matches neither branch in Toggle, so the value passed in is used unchanged.
			/// </summary>
			Max,
		}
		public TogglerOperation operation = TogglerOperation.AND;

		// togglers
		[SerializeField]
		protected List<Toggler> _togglers = new List<Toggler>();
		#endregion

		#region MonoBehaviour Handlers
		protected override void Awake() {
			// Rebuilt before the base initializes, so the togglers get this group as controller.
			if (Application.isPlaying) {
				RebuildTogglers();
			}

			base.Awake();
		}

		protected override void OnInitialize() {
			base.OnInitialize();

			for (int i = 0; i < _togglers.Count; ++i) {
				var toggler = _togglers[i];
				if (toggler == null) continue;

				toggler.controller = this;

				if (!toggler.initialized) {
					toggler.Initialize();
				}
			}
			// 토글
			Toggle(true, null);
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			for (int i = 0; i < _togglers.Count; ++i) {
				var toggler = _togglers[i];
				if (toggler == null) continue;
				toggler.controller = null;
			}
		}
		protected override void Update() {
			base.Update();

			// In play mode the list stays as it was built in Awake.
			if (Application.isPlaying) return ;

			RebuildTogglers();
		}
		#endregion

		#region public
		public void RebuildTogglers() {
			_togglers.Clear();
			GetComponents(_togglers);

			for (int i = 0; i < _togglers.Count; ++i) {
				var toggler = _togglers[i];
				if (toggler == this) {
					_togglers.RemoveAt(i--);
				}
			}
		}
		#endregion

		public bool Toggle(bool on, Toggler toggler) {
			if (!initialized) {
				Initialize();
			}

			if (operation == TogglerOperation.AND) {
				on = true;
				foreach (var t in _togglers) {
					// With no members, AND gives true and OR gives false.
					on = on && t.isOn;
				}
			}
			else if (operation == TogglerOperation.OR) {
				on = false;
				foreach (var t in _togglers) {
					on = on || t.isOn;
				}
			}
			Toggle(on);

			return true;
		}
	}
}
