/*
 * Tracks the item equipped in each EquipSlot and keeps one combined ItemOptionContainer in step
 * with them. The base class drives equipping. The overrides here check that an item's template
 * targets the slot, add the equipment's item and scene options to the container on equip, remove
 * them on unequip, and take an equipped item out of its bag. The container is marked dirty after
 * network data arrives.
 */
using UnityEngine;
using NorneFen;
using NorneFen.Network;
using NorneFen.GDK;

namespace TORRILIO
{
    public class ItemEquipments : ItemEquipmentsEnum<EquipSlot>
    {
        public NorneFen.GDK.Item None;
        public NorneFen.GDK.Item LeftHand;
        public NorneFen.GDK.Item RightHand;
        public NorneFen.GDK.Item Body;
        public NorneFen.GDK.Item Head;
        public NorneFen.GDK.Item Boots;
        public NorneFen.GDK.Item Gloves;
        public NorneFen.GDK.Item Cloak;
        public NorneFen.GDK.Item Neck;
        public NorneFen.GDK.Item Ring1;
        public NorneFen.GDK.Item Ring2;
        public NorneFen.GDK.Item Belt;
        public NorneFen.GDK.Item Pet;
        public NorneFen.GDK.Item TShirt;
        public NorneFen.GDK.Item Rune;
        public NorneFen.GDK.Item Potion1;
        public NorneFen.GDK.Item Potion2;
		[DataObservable]
		public ItemOptionContainer itemOptionContainer = new ItemOptionContainer();

		public static EnumDelegates<object, NorneFen.GDK.Item, EquipSlot> _delegates = new EnumDelegates<object, NorneFen.GDK.Item, EquipSlot>(typeof(ItemEquipments));
		public override EnumDelegates<object, NorneFen.GDK.Item, EquipSlot> delegates { get { return _delegates; } }

		public override bool IsEquippable(EquipSlot equipSlot, NorneFen.GDK.Item itemInstance)
		{
			ItemEquipment itemEquipment = itemInstance.template as ItemEquipment;
			// Ring2 is checked as Ring1, so a template marked Ring1 fits either ring slot; every
			// other slot must match exactly.
			if (equipSlot == EquipSlot.Ring2)
				equipSlot = EquipSlot.Ring1;

			if (itemEquipment == null || itemEquipment.equipSlot != equipSlot)
				return false;
				
			return true;
		}

		protected override void OnEquipped(EquipSlot equipSlot, NorneFen.GDK.Item itemInstance)
		{
			base.OnEquipped(equipSlot, itemInstance);
			
			ItemEquipment itemEquipment = itemInstance as ItemEquipment;
			if (itemEquipment != null)
			{
				// These options are removed again in OnUnequipped, so the container holds only
				// what is currently equipped.
				itemEquipment.itemOptions.AffectsTo(itemOptionContainer);
                itemEquipment.itemSceneOptions.AffectsTo(itemOptionContainer);
			}
			
			Item itemInstanceItem = itemInstance as Item;
			// An equipped item leaves its bag, so it never sits in a bag and a slot at once. A
			// non-TORRILIO item throws here.
			if (itemInstanceItem.itemBag != null)
				itemInstanceItem.itemBag.RemoveItem(itemInstanceItem);
		}

		protected override void OnUnequipped(EquipSlot equipSlot, NorneFen.GDK.Item itemInstance)
		{
			base.OnUnequipped(equipSlot, itemInstance);

			ItemEquipment itemEquipment = itemInstance as ItemEquipment;
			if (itemEquipment != null)
			{
				itemEquipment.itemOptions.UnAffectsTo(itemOptionContainer);
				itemEquipment.itemSceneOptions.UnAffectsTo(itemOptionContainer);
			}
		}

		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);
			
			// Flags the container dirty after each received response.
			if (itemOptionContainer != null)
				itemOptionContainer.dirty = true;
		}

        public void UpdateScene()
        {
            // Refreshes the scene for each slot holding an ItemEquipment; other slots are skipped.
            for (int iSlot = 0; iSlot < slotCount; iSlot++)
            {
                ItemEquipment itemEquipment = GetItem(iSlot) as ItemEquipment;
                if (itemEquipment != null)
                    itemEquipment.UpdateScene();
            }
        }
    }
}
