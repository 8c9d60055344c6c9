using UnityEngine;

namespace NorneFen.UI
{
	/// <summary>
	/// Shows one MenuComponent at a time: showing a menu hides the one shown before.
	/// </summary>
	public class UIMenu : DataContainer
	{
		[DataObservable]
		public MenuComponent currentMenu { get; private set; }

		#region UGUI Event Functions
		protected virtual void Awake()
		{
		}

		protected virtual void Update()
		{
			// A menu destroyed or hidden elsewhere is no longer the current one.
			if (!ReferenceEquals(currentMenu, null) && (!currentMenu || !currentMenu.gameObject.activeSelf))
				HideMenu();
		}
		#endregion

		public void ShowMenu(MenuComponent menu)
		{
			if (currentMenu && currentMenu != menu)
				currentMenu.gameObject.SetActive(false);

			currentMenu = menu;
			if (menu)
				menu.gameObject.SetActive(true);

			this.UpdateData("currentMenu", currentMenu);
		}

		public void HideMenu()
		{
			if (currentMenu)
				currentMenu.gameObject.SetActive(false);
			currentMenu = null;

			this.UpdateData("currentMenu", currentMenu);
		}
	}
}
