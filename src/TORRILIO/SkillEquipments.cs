/*
 * Skill equipment slots keyed by SkillSlot that sum the skill options of equipped skill items into
 * skillOptions. Equipping adds an item's options and takes the item out of its bag. Unequipping
 * subtracts the options again, and received server data marks the sum dirty.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using UnityEngine;

namespace TORRILIO
{
	public class SkillEquipments : ItemEquipmentsEnum<SkillSlot>
	{
		public static EnumDelegates<object, NorneFen.GDK.Item, SkillSlot> _delegates = new EnumDelegates<object, NorneFen.GDK.Item, SkillSlot>(typeof(SkillEquipments));
		public override EnumDelegates<object, NorneFen.GDK.Item, SkillSlot> delegates { get { return _delegates; } }

		public NorneFen.GDK.Item		None;
		public NorneFen.GDK.Item		Slot_0;
		public NorneFen.GDK.Item		Slot_1;
		public NorneFen.GDK.Item		Slot_2;
		public NorneFen.GDK.Item		Slot_3;

		[DataObservable]
		public SkillOptionContainer	skillOptions = new SkillOptionContainer();

		public bool EquipItemSequence(ItemSkill skillItem)
		{
			// Scans indices 3 down to 0 and equips into the highest empty one. If all four are
			// occupied, it returns false without equipping.
			for (int i = 3; i >= 0; --i)
			{
				var item = this.GetItem(i);
				if (item)
				{
					continue;
				}

				NorneFen.GDK.Item removedItem;
				return this.EquipItem(i, skillItem, out removedItem);
			}

			return false;
		}

		public override bool IsEquippable(SkillSlot skillSlot, NorneFen.GDK.Item itemInstance)
		{
			// Accepts only items whose template is an ItemSkill.
			return itemInstance.template as ItemSkill;
		}

		protected override void OnEquipped(SkillSlot skillSlot, NorneFen.GDK.Item itemInstance)
		{
			base.OnEquipped(skillSlot, itemInstance);

			var skillItem = itemInstance as ItemSkill;
			if (skillItem)
			{
				skillItem.skillOptions.AffectsTo(this.skillOptions);
			}

			var equippedItem = (itemInstance as Item);
			// An equipped item no longer stays in its bag.
			if (equippedItem.itemBag)
			{
				equippedItem.itemBag.RemoveItem(equippedItem);
			}
		}

        protected override void OnUnequipped(SkillSlot skillSlot, NorneFen.GDK.Item itemInstance)
        {
            base.OnUnequipped(skillSlot, itemInstance);

            var skillItem = itemInstance as ItemSkill;
            if (skillItem)
            {
                skillItem.skillOptions.UnAffectsTo(this.skillOptions);
            }
        }

		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			if (this.skillOptions != null)
			{
				// Marks the summed options dirty after server data arrives.
				this.skillOptions.dirty = true;
			}
		}
	}
}
