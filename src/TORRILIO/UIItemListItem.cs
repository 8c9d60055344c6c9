/*
 * List entry that exposes its template as an Item and as each item subtype for binding. Each cast
 * yields null when the template is not of that type, so bindings can use whichever property is
 * non-null to pick a layout.
 */
using NorneFen;
using NorneFen.GDK;
using UnityEngine;

namespace TORRILIO
{
	public class UIItemListItem : UITemplateListItem
	{
        [DataObservable]
        new public Item item
        {
            get
            {
                return template as Item;
            }
        }

        [DataObservable]
        public ItemCurrency itemCurrency
        {
            get
            {
                return template as ItemCurrency;
            }
        }

        [DataObservable]
        public ItemEquipment itemEquipment
        {
            get
            {
                return template as ItemEquipment;
            }
        }

        [DataObservable]
        public ItemUsable itemUsable
        {
            get
            {
                return template as ItemUsable;
            }
        }

        [DataObservable]
        public ItemSkill itemSkill
        {
            get
            {
                return template as ItemSkill;
            }
        }
    }
}
