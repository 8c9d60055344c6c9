/*
 * A crafting list whose cells are UICraftItemSlot objects, sized to the exchange slot count plus
 * one expand cell while a slot requirement remains. Start validates the slots before base setup
 * builds the cells. Expanding opens a dialog showing the requirement's price; on confirm it calls
 * ExpandSlot and then clears and rebuilds the list. Clicking a finished slot commits its result
 * into the player's inventory after checking for space.
 */
using UnityEngine;

using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Network;

namespace TORRILIO
{
	public class UICraftItemSlots : UIItemExchangeSlots
	{
		// 	옵저버블 타입
		//
		//		itemExchangeSlots (이벤트)
		// 
		//		이벤트 타입
		//
		//		OnClickExpandSlot ()

		[DataObservable]
		public new ItemExchangeSlots itemExchangeSlots
		{
			get
			{
				return base.itemExchangeSlots as ItemExchangeSlots;
			}
			set
			{
				base.itemExchangeSlots = value;
			}
		}

		protected override void Start()
		{
			itemExchangeSlots.ValidateSlots();

			base.Start();
		}

		public override void SetupSize(int size)
		{
			// The size argument is ignored; the size always comes from maxSlotCount, plus one cell
			// while a requirement exists.
			if (itemExchangeSlots.slotRequirement != null)
				base.SetupSize(itemExchangeSlots.maxSlotCount + 1);
			else
				base.SetupSize(itemExchangeSlots.maxSlotCount);
		}

		public void OnClickExpandSlot()
		{
			CommonRequirements slotRequirement = itemExchangeSlots.slotRequirement;
			if (slotRequirement == null)
				return;

			UIDlgCommon dlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
			dlgCommon.title = "Dialog/CraftItem/ExpandSlot/Title";
			dlgCommon.text = "Dialog/CraftItem/ExpandSlot/Content";

			if (slotRequirement.price1 != null)
			{
				dlgCommon.checkCurrency = true;
				dlgCommon.currency.CopyFrom(slotRequirement.price1);
				dlgCommon.UpdateData();
			}

			dlgCommon.AddLabelButton("Button/Cancel", true);
			// The dialog is closed only in the confirm handler after ExpandSlot succeeds, so a
			// failed expansion leaves it open.
			dlgCommon.AddLabelButton("Button/Expand", false, OnClickExpandConfirm);
		}

		void OnClickExpandConfirm(DialogBase dlg, object arg)
		{
			if (!itemExchangeSlots.ExpandSlot())
				return;
			
			dlg.CloseDialog();

			// The list is cleared, resized and rebuilt in this order so the cell count matches the
			// new maxSlotCount and the expand cell moves to the new end.
			ClearList(false);
			SetupSize(0);
			InitList();
		}

		public override void OnClickItem(UIItemExchangeSlot slot)
		{
			base.OnClickItem(slot);

			if (!slot.isDone)
				return;

			if (!slot.slot.resultItem.isValid)
			{
				LogMon.LogError("UICraftItemSlots.OnClicckItem() ercror : slot.isDone (true), resultItem (null) !!!", this);
				return;
			}

			Item newItem = slot.slot.resultItem.item as Item;

			// Checked first so a full inventory gets a popup instead of a failed commit.
			if (!D.selfCharacter.itemInventory.CanAddItem(newItem))
			{
				UIManager.instance.AddPopupMessage("Popup/Message/GetItem/ErrorNoSlot");
				return;
			}

			if (!itemExchangeSlots.CommitResultItem(slot.slot as ItemExchangeSlot, D.selfCharacter.itemInventory))
			{
				LogMon.LogError("UICraftItemSlots.OnClicckItem() ercror : CommitResultItem() failed, Item(" + newItem.debugInfo + ") !!!", this);
				return;
			}

			// Redraws the cells so the committed slot shows its new state.
			RefreshItems();
		}
	}
}
