/*
 * Dialog that pairs an item bag grid with an exchange grid; on close it runs the base logic, then
 * clears each list that is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NorneFen.UI;
using NorneFen.Grid;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.UIDlgItemExchange")]
    public class UIDlgItemExchange : DlgCommon
    {
        public UIItemBag            uiItemBag;
        public UIItemExchange       uiItemExchange;

        protected override void OnCloseDialog()
        {
            base.OnCloseDialog();

            if (uiItemBag)
                uiItemBag.ClearList(isDestroying);
            if (uiItemExchange)
                uiItemExchange.ClearList(isDestroying);
        }
    }
}
