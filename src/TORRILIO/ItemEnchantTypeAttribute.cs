/*
 * Key-selection attribute whose choices come from ItemManager's GetEnchantTypeList, so a marked
 * field picks one enchant type from that list.
 */
using UnityEngine;
using NorneFen;
using NorneFen.FX;
using Newtonsoft.Json;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
    using NorneFen.GDK;
    using NorneFen.Network;

    public class ItemEnchantTypeAttribute : KeySelectionAttribute
    {
        public ItemEnchantTypeAttribute() : base(typeof(ItemManager), "GetEnchantTypeList", false, true)
        {
        }
    }

}
