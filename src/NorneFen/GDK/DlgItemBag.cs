/*
 * Dialog whose close runs the base close logic and then empties the assigned item bag grid,
 * passing along whether the dialog is being destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen.Grid;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIDlgItemBag")]
    public class DlgItemBag : DlgCommon
    {
        public UIItemBag    uiItemBag;

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            if (uiItemBag)
                uiItemBag.ClearList(isDestroying);
        }
    }
}
