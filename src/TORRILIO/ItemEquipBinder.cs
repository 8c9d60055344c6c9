/*
 * Holds one ItemEquipBinderData per equipment slot, each field named after an EquipSlot value from
 * None to Potion2. The static delegates table is built once from this type and shared by every
 * instance through the delegates override.
 */
using System.Text;
using UnityEngine;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
    public class ItemEquipBinder : ItemEquipBinderEnum<EquipSlot>
    {
        public ItemEquipBinderData None;
		public ItemEquipBinderData LeftHand;
		public ItemEquipBinderData RightHand;
        public ItemEquipBinderData Body;
        public ItemEquipBinderData Head;
        public ItemEquipBinderData Boots;
        public ItemEquipBinderData Gloves;
        public ItemEquipBinderData Cloak;
        public ItemEquipBinderData Neck;
		public ItemEquipBinderData Ring1;
		public ItemEquipBinderData Ring2;
		public ItemEquipBinderData Belt;
        public ItemEquipBinderData Pet;
        public ItemEquipBinderData TShirt;
        public ItemEquipBinderData Rune;
		public ItemEquipBinderData Potion1;
		public ItemEquipBinderData Potion2;

		public static EnumDelegates<object, ItemEquipBinderData, EquipSlot> _delegates = new EnumDelegates<object, ItemEquipBinderData, EquipSlot>(typeof(ItemEquipBinder));
		public override EnumDelegates<object, ItemEquipBinderData, EquipSlot> delegates { get { return _delegates; } }
    }
}
