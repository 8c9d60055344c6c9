/*
 * A cell in the crafting list that shows one exchange slot and its finish, cancel and craft
 * buttons. The cell at index maxSlotCount, which has no slot, becomes an expand entry when further
 * slot requirements exist, and it exposes whether the player's level meets the next requirement.
 * Finish and cancel ask for confirmation through a common dialog. If no dialog opens, they act
 * directly on the slot.
 */
using UnityEngine;

using NorneFen.UI;
using NorneFen.GDK;
using NorneFen;

namespace TORRILIO
{
	public class UICraftItemSlot : UIItemExchangeSlot
	{
		// 	옵저버블 타입
		//
		//		slot (이벤트)
		// 
		//		isExpandable (옵저블, 런타임)
		// 
		//		hasEnoughLevel (옵저블, 런타임)
		// 
		//		hasNotEnoughLevel (옵저블, 런타임)
		//
		//		이벤트 타입
		// 
		//		OnClickFinishNow ()
		// 
		//		OnClickCancel ()
		//
		//		OnClickCraft ()

		[System.NonSerialized, DataObservable]
		public bool isExpandable = true;

		[System.NonSerialized, DataObservable]
		public bool hasEnoughLevel = true;

		[System.NonSerialized, DataObservable]
		public bool hasNotEnoughLevel = true;

		[DataObservable]
		public new ItemExchangeSlot slot { get { return base.slot as ItemExchangeSlot; } }

		public new ItemExchangeSlots slots { get { return uiSlots.itemExchangeSlots as ItemExchangeSlots; } }

		protected override void OnRefreshItem()
		{
			base.OnRefreshItem();

			// Expandable only for the extra cell past the last real slot, and only while a
			// requirement exists at that index: with maxSlotCount 4 and 6 requirements, cell 4
			// qualifies.
			isExpandable = slot == null && pagedIndex == uiSlots.itemExchangeSlots.maxSlotCount && slots.slotRequirements.Count > pagedIndex;
			if (isExpandable)
				isEmpty = false;

			if (isExpandable)
			{
				// A requirement on a factor other than level counts as met, so hasEnoughLevel is
				// true and hasNotEnoughLevel false. Outside the expand cell both flags keep their
				// previous values.
				hasEnoughLevel = slots.slotRequirement.factorType != Factor.Level || D.selfCharacter.levelContainer.Level >= slots.slotRequirement.minFactorValue;
				hasNotEnoughLevel = slots.slotRequirement.factorType == Factor.Level && D.selfCharacter.levelContainer.Level < slots.slotRequirement.minFactorValue;
			}
		}

		[DataFunction]
		public void OnClickFinishNow()
		{
			if (slot == null)
				return;

			UIDlgCommon dlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
			if (dlgCommon)
			{
				dlgCommon.showTitle = false;
				dlgCommon.text = "Dialog/CraftItem/Message/ConfirmFinish";
				dlgCommon.AddLabelButton("Button/Cancel", true);
				dlgCommon.AddLabelButton("Button/OK", true, OnConfirmFinish);
			}
			else
				slot.FinishNow();
		}

		void OnConfirmFinish(DialogBase dlg, object arg)
		{
			// Rechecked because the slot can be unbound while the dialog is open.
			if (slot != null)
				slot.FinishNow();
		}

		[DataFunction]
		public void OnClickCancel()
		{
			if (slot == null)
				return;

			UIDlgCommon dlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
			if (dlgCommon)
			{
				dlgCommon.showTitle = false;
				dlgCommon.text = "Dialog/CraftItem/Message/ConfirmCancel";
				dlgCommon.AddLabelButton("Button/Cancel", true);
				dlgCommon.AddLabelButton("Button/OK", true, OnConfirmCancel);
			}
			else if (slot.CancelExchange(D.selfCharacter.itemInventory))
				slots.ValidateSlots();
			else
				UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
		}

		void OnConfirmCancel(DialogBase dlg, object arg)
		{
			if (slot != null)
			{
				if (slot.CancelExchange(D.selfCharacter.itemInventory))
					slots.ValidateSlots();
				else
					UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
			}
		}

		[DataFunction]
		public void OnClickCraft()
		{
			if (slot == null)
				return;

			// Starts crafting with this slot's inputs taken from the player's inventory.
			slot.PlayExchange(true, D.selfCharacter.itemInventory);
		}
	}
}
