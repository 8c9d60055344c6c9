// Stand-in for Unity's UnityEngine.UI.ToggleGroup: the toggles that keep one another exclusive.
// The toggles join it through Toggle.group; one coming on switches the others off.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField]
		bool mAllowSwitchOff;

		readonly List<Toggle> mToggles = new List<Toggle>();

		/// <summary>Whether the last toggle on may be switched off, leaving none on.</summary>
		public bool allowSwitchOff
		{
			get { return mAllowSwitchOff; }
			set { mAllowSwitchOff = value; }
		}

		internal void RegisterToggle(Toggle toggle)
		{
			if (!mToggles.Contains(toggle))
				mToggles.Add(toggle);
		}

		internal void UnregisterToggle(Toggle toggle)
		{
			mToggles.Remove(toggle);
		}

		/// <summary>Switches off every other toggle of the group.</summary>
		internal void NotifyToggleOn(Toggle toggle)
		{
			mToggles.RemoveAll(t => t == null || t.group != this);
			foreach (Toggle other in mToggles.ToArray())
			{
				if (other != toggle)
					other.SwitchOffByGroup();
			}
		}

		internal bool AnyOtherToggleOn(Toggle toggle)
		{
			foreach (Toggle other in mToggles)
			{
				if (other != null && other != toggle && other.group == this && other.isOn)
					return true;
			}
			return false;
		}
	}
}
