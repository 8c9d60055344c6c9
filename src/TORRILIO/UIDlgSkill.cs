/*
 * Skill bag dialog with two tabs: tab 0 equips skills and tab 1 enchants them. selectedItem is the
 * shared state. Setting it syncs the bag selection, each equip slot's candidate and highlight,
 * and, in enchant mode, the enchant slots. Clicking an equip slot moves the selected skill into it
 * and swaps any displaced skill into the vacated slot or the inventory. Clicking the bag while an
 * equipped skill is selected unequips it. The bag lists only non-consumable ItemSkill items, and
 * in enchant mode equipped skills are inserted at its front. Handlers are attached in Awake and
 * Start and detached in OnDestroy.
 */
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UIDlgSkill : UIDlgItemBag, IUIEnchantItemContainer
	{
		public ToggleTabs									toggleTabs;
		public List<UIEquipSlot>							equipSlotList = new List<UIEquipSlot>();
		public UIEnchantItem								uiEnchantItem;

		private Item										mSelectedItem;

		///////////////////////////////////////////////////////////////////////////////
		// global variables

		public bool modeEquip
		{
			// Both modes are false when there is no toggleTabs.
			get { return toggleTabs && toggleTabs.activeTabIndex == 0; }
		}

		public bool modeEnchant
		{
			get { return toggleTabs && toggleTabs.activeTabIndex == 1; }
		}

		[DataObservable]
		public override Item selectedItem
		{
			get { return mSelectedItem; }
			set
			{
				if (this.CheckUpdateData("selectedItem", ref mSelectedItem, value))
				{
					// In enchant mode a new selection is placed into both the source slot and the
					// scroll slot.
					if (modeEnchant && uiEnchantItem)
					{
						uiEnchantItem.SetSourceItem(mSelectedItem);
						uiEnchantItem.SetScrollItem(mSelectedItem);
					}

					this.UpdateData("itemSkill", itemSkill);
					this.UpdateData("itemSelected", itemSelected);
				}

				// This runs even when the value did not change, so reassigning the same item still
				// re-syncs the bag and the slots.
				if (value)
					uiItemBag.AddSelectedItem(value, true);
				else
					uiItemBag.ClearSelectedItem();

				uiItemBag.RefreshSelectedItems();

				for (var i = 0; i < equipSlotList.Count; ++i)
				{
					if (!equipSlotList[i]) continue;
					equipSlotList[i].candidateItem = value;
					// Only the slot that already holds the selected item is highlighted.
					equipSlotList[i].isSelected = equipSlotList[i].itemInstance && equipSlotList[i].itemInstance == value;
				}
			}
		}

		[DataObservable]
		public ItemSkill itemSkill
		{
			get { return selectedItem as ItemSkill; }
		}

		[DataObservable]
		public bool itemSelected
		{
			get { return selectedItem; }
		}

		[DataObservable]
		public bool canBeSourceItem
		{
			get { return CanBeSourceItem(selectedItem) && selectedItem != uiEnchantItem.sourceItem; }
		}

		[DataObservable]
		public bool canBeScrollItem
		{
			get { return CanBeScrollItem(selectedItem) && selectedItem != uiEnchantItem.scrollItem; }
		}

		[DataObservable]
		public bool canBeOptionItem
		{
			get { return CanBeOptionItem(selectedItem) && selectedItem != uiEnchantItem.optionItem; }
		}

		/// <summary>
		/// Re-exposes the base bag typed as the game's UIItemBag.
		/// </summary>
		new public UIItemBag uiItemBag
		{
			get { return base.uiItemBag; }
		}

		///////////////////////////////////////////////////////////////////////////////
		// functions

		protected override void Awake()
		{
			base.Awake();

			if (uiItemBag)
			{
				// Replaces the bag's filter and hooks list building, so OnBuildItemList can add
				// equipped skills.
				uiItemBag.isInList = IsInList;
				uiItemBag.onBuildList.Add(OnBuildItemList);
			}

			toggleTabs.onChangeTab.Add(OnChangeTab);
			uiEnchantItem.container = this;
			uiEnchantItem.onClickSlot.Add(OnClickEnchantSlot);
		}

		protected override void Start()
		{
			base.Start();

			for (var i = 0; i < equipSlotList.Count; ++i)
			{
				if (!equipSlotList[i]) continue;
				// Every slot edits the dialog character's skill equipments.
				equipSlotList[i].itemEquipments = character.skillEquipments;
				equipSlotList[i].onClickSlot.Add(OnClickEquipSlot);
			}

			uiEnchantItem.Setup();

			RefreshItemBag();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (uiItemBag)
				uiItemBag.onBuildList.Remove(OnBuildItemList);

			toggleTabs.onChangeTab.Remove(OnChangeTab);

			for (var i = 0; i < equipSlotList.Count; ++i)
			{
				if (equipSlotList[i])
					equipSlotList[i].onClickSlot.Remove(OnClickEquipSlot);
			}

			uiEnchantItem.onClickSlot.Remove(OnClickEnchantSlot);
		}

		protected virtual void OnChangeTab(ToggleTabs tabs)
		{
			// Clears the selection so an item picked under one tab does not carry over to the
			// other.
			selectedItem = null;
			RefreshItemBag();
		}

		public override void RefreshItemBag()
		{
			base.RefreshItemBag();

			if (uiItemBag)
			{
				uiItemBag.RebuildList();
			}

			uiEnchantItem.RefreshRates();
		}

		private void OnClickEquipSlot(UIEquipSlot equipSlot)
		{
			// Slots are locked while an enchant is running.
			if (uiEnchantItem.isEnchanting)
				return;

			if (!character.skillEquipments)
				return;

			// With nothing selected, clicking a filled slot selects its skill and clicking an
			// empty slot does nothing.
			if (!selectedItem)
			{
				if (equipSlot.itemInstance)
					selectedItem = equipSlot.itemInstance as Item;
				return;
			}

			var selectedItemSlotType = -1;

			// An already-equipped skill is unequipped first, and its slot index is kept for the
			// swap. A skill from the bag leaves the index at -1.
			if (selectedItem.itemContainer == character.skillEquipments)
			{
				selectedItemSlotType = selectedItem.itemContainerIndex;
				character.skillEquipments.UnequipItem(selectedItem);
			}

			NorneFen.GDK.Item unequippedItem;

			if (!character.skillEquipments.EquipItem(equipSlot.equipSlot, selectedItem, out unequippedItem))
			{
				NorneFen.GDK.Item remainItem;

				// 기존에 있던 swap
				if (!character.skillEquipments.EquipItem(selectedItemSlotType, selectedItem, out remainItem))
				{
					LogMon.LogError("UIDlgSkill.OnClickEquipSlot() error : SkillEquipments.EquipItem() failed, selectedItem (" + selectedItem.debugInfo + "), unequipped (" + (unequippedItem ? unequippedItem.debugInfo : "null") + ") !!!");
				}

				return;
			}
			else
			{
				for (var i = 0; i < equipSlotList.Count; ++i)
				{
					if (equipSlotList[i])
						equipSlotList[i].RefreshSlot();
				}
			}

			// A displaced skill with no container is swapped into the selected skill's old slot.
			// For example, with A in slot 0 and B in slot 1, selecting A and clicking slot 1
			// leaves B in slot 0. Otherwise it goes to the inventory.
			if (unequippedItem && unequippedItem.itemContainer == null)
			{
				if (selectedItemSlotType >= 0)
				{
					NorneFen.GDK.Item remainItem;

					if (!character.skillEquipments.EquipItem(selectedItemSlotType, unequippedItem, out remainItem))
					{
						// If the swap fails, the displaced skill is added to the inventory, and
						// anything the swap pushed out is force-added.
						character.itemInventory.AddItem(unequippedItem);
					}
					else
					{
						if (remainItem && remainItem.itemContainer == null)
							character.itemInventory.AddItemForce(remainItem);
					}
				}
				else
					character.itemInventory.AddItem(unequippedItem);
			}

			RefreshItemBag();

			// The selection is cleared after each completed move.
			selectedItem = null;
		}

		private void OnClickEnchantSlot(UIEnchantItem uiEnchantItem, UITemplateRef slot)
		{
			if (uiEnchantItem.isEnchanting)
				return;

			// Checked in order: source, scroll, option. A click on the source slot that fits none
			// of these clears the source.
			if (slot == uiEnchantItem.uiSourceSlot && canBeSourceItem)
			{
				uiEnchantItem.SetSourceItem(selectedItem);
			}

			else if (slot == uiEnchantItem.uiScrollSlot && canBeScrollItem)
			{
				uiEnchantItem.SetScrollItem(selectedItem);
			}

			else if (slot == uiEnchantItem.uiOptionSlot && canBeOptionItem)
			{
				uiEnchantItem.SetOptionItem(selectedItem);
			}

			else if (uiEnchantItem.uiSourceSlot == slot)
			{
				uiEnchantItem.SetSourceItem(null);
			}

			// Every enchant-slot click ends with no selection and a refreshed bag.
			selectedItem = null;

			uiEnchantItem.RefreshEnchantSlots(true);
			RefreshItemBag();
		}

		override protected bool IsInList(NorneFen.GDK.Item _item)
		{
			// 공격 타입 스킬만 장착이 가능합니다.
			var itemSkill = _item as ItemSkill;
			// Only ItemSkill items pass the filter.
			if (!itemSkill) return false;

			// 보석/물약 등 사용 가능 아이템을 제외합니다.
			if (itemSkill.decreaseCountWhenUse) return false;

			if (modeEnchant)
			{
				// In enchant mode, uiEnchantItem narrows the list further.
				return uiEnchantItem.IsInList(itemSkill, true, false);
			}

			return true;
		}

		override protected void OnClickItemBag1(NorneFen.GDK.UIItemBagItem bagItem)
		{
			if (uiEnchantItem.isEnchanting)
				return;

			// In equip mode with an equipped skill selected, any bag click is treated as a request
			// to unequip that skill.
			if (modeEquip && selectedItem && selectedItem.itemContainer == character.skillEquipments)
			{
				// 슬롯이 없으면 해제하지 않는다.
				if (character.itemInventory.emptySlots == 0)
				{
					UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
					selectedItem = null;
					return;
				}

				// 슬롯이 있는지 체크한다.
				if (!character.itemInventory.CanAddItem(selectedItem))
				{
					LogMon.LogError("UIDlgSkill.OnClickItemBag1() error : Inventory.CanAddItem() failed, Item (" + selectedItem.debugInfo + "), Inventory (" + character.itemInventory.debugInfo + ") !!!");
					return;
				}

				// The skill reaches the inventory only if unequipping succeeded, and the selection
				// is cleared either way.
				if (character.skillEquipments.UnequipItem(selectedItem))
				{
					character.itemInventory.AddItem(selectedItem);
				}

				selectedItem = null;
			}
			else
				selectedItem = bagItem.item as Item;
		}

		private void OnBuildItemList(NorneFen.GDK.UIItemBag itemBag, List<NorneFen.GDK.Item> itemList)
		{
			if (!D.selfCharacter)
				return;

			var insertIndex = 0;

			if (modeEnchant)
			{
				// Walks every SkillSlot value and inserts the equipped skills that pass the filter
				// at the front, in slot order. For example, skills in slots 0 and 2 give [skill0,
				// skill2, bag items...].
				for (var i = 0; i < ObjectContainerEnum_M<NorneFen.GDK.Item, SkillSlot>.enumInfo.valueArray.Length; ++i)
				{
					var equippedItem = D.selfCharacter.skillEquipments.GetItem((SkillSlot)ObjectContainerEnum_M<NorneFen.GDK.Item, SkillSlot>.enumInfo.valueArray.GetValue(i)) as Item;
					if (!equippedItem) continue;

					if (IsInList(equippedItem))
					{
						itemList.Insert(insertIndex++, equippedItem);
					}
				}
			}
		}

		public void OnEnchant()
		{
			// After enchanting, the source item is reselected, so the bag highlight follows it.
			selectedItem = uiEnchantItem.sourceItem;

			if (uiItemBag)
			{
				uiItemBag.RebuildList();
				uiItemBag.RefreshSelectedItems();
			}
		}

		public bool CanBeSourceItem(Item item)
		{
			return false;
		}

		public bool CanBeScrollItem(Item item)
		{
			return false;
		}

		public bool CanBeOptionItem(Item item)
		{
			return false;
		}
	}
}
