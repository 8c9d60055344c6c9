/*
 * Exposes the shortcut's item as this namespace's Item type and republishes it as item whenever
 * the shortcut's item changes.
 */
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    public class ItemShortcutSlot : NorneFen.GDK.ItemShortcutSlot
    {
        [DataObservable]
        public Item item => itemShortcut.item as Item;

        public override void OnChangeItem()
        {
            base.OnChangeItem();
            this.UpdateData("item", item);
        }
    }
}
