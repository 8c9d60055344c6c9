using UnityEngine;
using System.Xml.Schema;


namespace NorneFen.GDK
{
    /// <summary>
    /// Slot names must match the field names of TestItemEquipments, which reflection looks up by
    /// name.
    /// </summary>
    public enum TestEquipSlot
    {
        LeftHand,
        RightHand,
        Armor
    }
    
    /// <summary>
    /// My Equipment Container Example
    /// </summary>
    public class TestItemEquipments : ItemEquipmentsEnum<TestEquipSlot>
    {
        public static EnumDelegates<object, Item, TestEquipSlot> _delegates =
            new EnumDelegates<object, Item, TestEquipSlot>(typeof(TestItemEquipments));
        
        public override EnumDelegates<object, Item, TestEquipSlot> delegates { get { return _delegates; } }

        public Item LeftHand;
        public Item RightHand;
        public Item Armor;

        /// <summary>
        /// Is equipable item to equip slot. If this method return false, slot can't be equipped.
        /// </summary>
        /// <param name="equipSlot">Specific equip slot</param>
        /// <param name="itemInstance">available item</param>
        public override bool IsEquippable(TestEquipSlot equipSlot, Item itemInstance)
        {
            return true;
        }
    }
}
