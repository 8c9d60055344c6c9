/*
 * Handles items both in the game world and in inventories. ItemActor waits out a delay, plays a
 * drop from one point to another, and then either gives the item to the owning player character or
 * leaves it lying as Dropped. ItemBag extends the library bag with purchasable bonus slots, a
 * trash mode that sorts by the time an item was trashed, and conversion to base currency on add.
 * ItemBagFilterCurrency turns entrance tickets and currency items into counters on the character
 * or player instead of bag slots, and ItemBagFilterTrash enforces which item statuses each bag
 * accepts and makes room in a full trash bag. ItemDropData carries per-roll drop values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Network;

using TORRILIO;

namespace TORRILIO
{
	//----------------------------------------------------------------------------
	public class ItemActor : Actor
	{
		/// <summary>
		/// Set only by Drop, and only when the new owner has a hunting bag; otherwise it stays
		/// empty, so ProcessDrop treats the drop as unowned.
		/// </summary>
		public System.Guid ownerId = System.Guid.Empty;

		//------------------------------------------------------------------------
		#region Cachable Implementation

		protected override void InstantiateFromCache()
		{
			base.InstantiateFromCache();

			// Reset on reuse from the cache so a pooled actor never starts with the previous
			// drop's owner.
			ownerId = System.Guid.Empty;
		}

		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			// Also cleared on return, so an actor sitting idle in the cache holds no owner id.
			ownerId = System.Guid.Empty;
		}

		#endregion

		//------------------------------------------------------------------------
		#region MonoBehaviour Implmentation

		protected override void OnLoaded()
		{
			base.OnLoaded();

			// Every reference is checked because the animator exists only once resources are
			// loaded; equipped items start in "Equipped", all others in "Idle".
			if (item && actorRes && actorRes.actorAnimator)
				actorRes.actorAnimator.ExecuteAction(item.isEquipped ? "Equipped" : "Idle", 1f);
		}

		protected virtual void Update()
		{
		}

		#endregion

		//------------------------------------------------------------------------
		public void Drop(Vector3 from, Vector3 to, Character newOwner, float delay, bool isLast)
		{
			if (debug || (newOwner && newOwner.actor.debug))
				LogMon.Log("ItemActor.Drop () : item(" + item.templateName + ") drops from(" + from + ") to(" + to + ") owner(" + (newOwner ? newOwner.debugInfo : "null") + ") delay(" + delay + ")");

			// An owner without a hunting bag is not recorded, so the item ends in Dropped instead
			// of being offered to that character.
			if (newOwner && newOwner.huntingBag)
				ownerId = newOwner.instanceId;
			else
				ownerId = System.Guid.Empty;

			// Runs as a coroutine so the delay does not block the caller; isLast is passed through
			// unchanged to PickupItem.
			StartCoroutine ( ProcessDrop(from, to, delay, isLast) );
		}

		IEnumerator ProcessDrop(Vector3 from, Vector3 to, float delay, bool isLast)
		{
			yield return UnityUtil.WaitForSeconds(delay);

			// Load is called before the position is set, so the actor exists when the drop starts
			// at the from point.
			Load();

			position = from;

			// The owner is looked up from the stored id; the cast yields null if the instance is
			// not a Character, and the drop then runs with no target actor.
			Character owner = CharacterManager.instance.GetInstance(ownerId) as Character;
			ClearAndExecute(ActionType.Dropping, owner ? owner.actor : null, to, true, true);

			// Polls once per frame until the Dropping action is no longer the current action.
			while(currentActionType == ActionType.Dropping)
				yield return null;

			// The owner is looked up again after the drop, so the check below uses the character
			// registered at that moment, not the one from before the wait.
			owner = CharacterManager.instance.GetInstance(ownerId) as Character;
			if (owner && owner.isPlayer)
			{
				// The drop time is stamped before the pickup attempt, so it is set even when
				// pickup fails.
				item.droppedTime = Time.time;

				// A player who cannot pick the item up leaves it on the ground in the Dropped
				// state.
				if (!owner.PickupItem(item, isLast))
					ClearAndExecute(ActionType.Dropped, null, null, false, true);

			}
			else
			{
				ClearAndExecute(ActionType.Dropped, null, null, false, true);
			}
		}

		protected override void OnExecuteCharacterAction(ActionInstanceBase actionInstance)
		{
			base.OnExecuteCharacterAction(actionInstance);
		}

		protected override void OnEndCharacterAction(ActionInstanceBase actionInstance)
		{
			base.OnEndCharacterAction(actionInstance);
		}
	}

	//----------------------------------------------------------------------------
	public class ItemBag : NorneFen.GDK.ItemBag
	{
		/// <summary>
		/// The value 101 is the key under which bonusSlotCount is sent as network data.
		/// </summary>
		public enum NetworkData : int
		{
			BonusSlotCount = 101,
		}

		//------------------------------------------------------------------------
		public bool isTrashBag;

		/// <summary>
		/// When this container holds a value for slotCountFactorType, that value replaces the base
		/// slot count in maxSlotCount.
		/// </summary>
		public FactorContainer slotCountFactor;
		public Factor slotCountFactorType;
		public CurrencyList bonusSlotPrices;

		//
		int mBonusSlotCount = 0;

		public bool unknownTestItem;

		//------------------------------------------------------------------------
		#region Data Container Implementation

		[DataObservable]
		public Currency bonusSlotPrice
		{
			get 
			{ 
				// A bag without a Character owner has no price, which makes BuyBonusSlot return
				// false.
				if (!owner)
					return null;

				// The price of the next slot is taken at index bonusSlotCount; for example, with 2
				// slots already bought, entry 2 of the list is asked for.
				return bonusSlotPrices ? bonusSlotPrices.GetCurrency(bonusSlotCount, true) : null;
			}
		}

		public int maxBonusSlotCount
		{
			// The number of price entries caps how many bonus slots can be bought.
			get { return bonusSlotPrices ? bonusSlotPrices.count : 0; }
		}

		[DataObservable, NetworkData((byte)NetworkData.BonusSlotCount)]
		public int bonusSlotCount
		{
			get { return mBonusSlotCount; }
			set
			{
				// Only the upper bound is clamped: with 3 price entries, setting 5 stores 3.
				value = Mathf.Min(value, maxBonusSlotCount);

				if(this.CheckUpdateData(ref mBonusSlotCount, value))
				{
					// The next-slot price depends on the count, so observers of bonusSlotPrice are
					// refreshed together with it.
					this.UpdateData("bonusSlotPrice", bonusSlotPrice);

					onChangeSlotCount.Invoke(this);

					// Which dirty call is used depends on whether item containers are stored as
					// sub-data, in which case the "Container" tag is passed.
					if (!ItemManager.instance.useItemContainerAsSubData)
						this.MakeDirty();
					else
						this.MakeDirty(0f, false, string.Empty, "Container");				
				}
			}
		}

		public override int maxSlotCount
        {
            get
            {
				// The factor value takes priority over the base count, and bonus slots are added
				// in both cases; a factor of 30 with 2 bonus slots gives 32.
				if (slotCountFactor && slotCountFactor.HasValue(slotCountFactorType))
					return (int)slotCountFactor.GetValue(slotCountFactorType) + bonusSlotCount;

				return base.maxSlotCount + bonusSlotCount;
			}
        }

		[DataObservable]
		public Character owner
		{
			get { return base.owner as Character; }
		}

		#endregion

		//------------------------------------------------------------------------
		protected override void OnReturnToCache()
		{
			base.OnReturnToCache();

			// Purchased slots are cleared so a pooled bag starts again at zero.
			mBonusSlotCount = 0;
		}

		public override bool AddItemForce(NorneFen.GDK.Item itemInstance, bool stack = true,
			System.Action<NorneFen.GDK.Item, int, int> onStacked = null,
			string logMessage = "",
			bool overSlot = false)
		{
			// Items are converted to their base currency form before the base add, so stacking and
			// filters see the converted item.
			if (CurrencyManager.instance)
				itemInstance = CurrencyManager.instance.ToBaseCurrency(itemInstance as Item);

			return base.AddItemForce(itemInstance, stack, onStacked, logMessage, overSlot);
		}

		protected override void OnAddedItem(NorneFen.GDK.Item itemInstance)
		{
			base.OnAddedItem(itemInstance);

			Item item = itemInstance as Item;

			// Runs after the base class has added the item; in a normal bag a non-Normal item is
			// reported as an error and the rest of the handling is skipped.
			if (!isTrashBag && item.itemStatus != ItemStatus.Normal)
			{
				item.ErrorItem(owner, "ItemBag.AddDeleted",
					"ItemBag", this.debugInfo,
					"ItemStatus", item.itemStatus.ToString());
				return;
			}

			// An item still linked to equipment is unequipped, so it is not held by both the bag
			// and the equipment.
			if (item.equipments != null)
			{
				LogMon.LogError("ItemBag.OnAddedItem() error : item (" + item.debugInfo + "), item.equipments (" + item.equipments.debugInfo + ") is not null !!!");
				item.equipments.UnequipItem(item);
			}

			// DateTime.MinValue means not yet trashed; the time is stamped only once, so an item
			// moved around within the trash keeps its first trash time.
			if (isTrashBag && item.trashedTime == System.DateTime.MinValue)
				item.trashedTime = Clock.UtcNow;
		}

		/// <summary>
		/// Trash bags sort newest first: an item trashed at 10:05 comes before one trashed at
		/// 10:00; other bags use the base ordering.
		/// </summary>
		protected override int CompareItems(NorneFen.GDK.Item _i1, NorneFen.GDK.Item _i2)
		{
			if (!isTrashBag)
				return base.CompareItems(_i1, _i2);

			Item item1 = _i1 as Item;
			Item item2 = _i2 as Item;

			if (item1.trashedTime > item2.trashedTime) return -1;
			if (item1.trashedTime < item2.trashedTime) return 1;

			return 0;
		}

		/// <summary>
		/// Filters the list in place; i-- after RemoveAt re-checks the element that shifted into
		/// index i.
		/// </summary>
		public void FindItems(System.Guid templateId, bool includeUnknown, bool includeEnchanted, List<Item> itemList)
		{			
			FindItems<Item>(templateId, itemList);

			for (int i = 0; i < itemList.Count; i++)
			{
				if (!includeUnknown && itemList[i].isUnknown)
					itemList.RemoveAt(i--);
				else if (!includeEnchanted && itemList[i].enchantNumber > 0)
					itemList.RemoveAt(i--);
			}
		}

		/// <summary>
		/// A bag filter, such as the currency filter, may answer first from counters; only
		/// otherwise are the matching stacks summed.
		/// </summary>
		public int GetItemCount(System.Guid templateId, bool includeUnknown = false, bool includeEnchanted = false)
		{
			int count = 0;
			if (GetItemCountFromFilter(templateId, out count))
				return count;

			count = 0;

			// The list comes from a pool, so it is cleared before use and returned after counting.
			List<Item> itemList = ObjectPoolManager.New <List<Item>>(int.MaxValue);
			itemList.Clear();
			FindItems(templateId, includeUnknown, includeEnchanted, itemList);

			for (int i = 0; i < itemList.Count; i++)
				count += itemList[i].itemCount;

			ObjectPoolManager.Return(itemList);

			return count;
		}

		/// <summary>
		/// Only slots holding an unknown item are changed; empty slots are skipped.
		/// </summary>
		public void IdentifyItems()
		{
			for (int i = 0; i < slots.Count; i++)
			{
				var item = slots[i] as Item;
				if (!item || !item.isUnknown)
					continue;

				item.isUnknown = false;		
			}			
		}

		public void AddSceneItems(int count)
		{			
			// Nothing is added without an owner, a scene, or any drop info in that scene.
			if (!owner || !owner.actor.scene || owner.actor.scene.iItemDropInfo.Count == 0)
				return;

			var enemies = owner.actor.scene.iItemDropInfo;
						
			for (int i = 0; i < count; i++)
			{
				int index = UnityEngine.Random.Range(0, enemies.Count);		
				var item = ItemManager.instance.CreateInstance (enemies[index].item.templateId, System.Guid.NewGuid()) as Item;
				// The Random.Range int overload excludes its maximum, hence the +1: a range of
				// (1,3) yields 1, 2 or 3.
				item.itemCount = UnityEngine.Random.Range((int)enemies[index].itemCount.x, (int)enemies[index].itemCount.y+1);
				item.SetupItem(true);

				// On the first failed add, the new instance is removed and the loop stops, so
				// fewer than count items may be added.
				if (!AddItem(item))
				{
					ItemManager.instance.RemoveInstance(item);
					break;
				}
			}
		}

		//------------------------------------------------------------------------
		#region Bonus Slot Implementation

		public bool BuyBonusSlot(bool confirmBuy = true)
		{
			var price = bonusSlotPrice;
			if (price == null)
				return false;

			// With confirmation, only the dialog is opened and true is returned at once; the
			// purchase itself happens later in OnConfirmBuyBonusSlot, which calls back with
			// confirmBuy false.
			if (confirmBuy)
			{
				var dlg = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
				dlg.title = "Dialog/Inventory/BuySlot/Title";
				dlg.text = "Dialog/Inventory/BuySlot/Message";

				if (price.isValid)
				{
					dlg.item = price.currencyItem;
					dlg.itemCount = price.currencyCount;
				}

				dlg.AddLabelButton("Button/Cancel", true);
				dlg.AddLabelButton("Button/OK", false, OnConfirmBuyBonusSlot);

				return true;
			}

			// Funds are checked before anything is deducted, and the count is raised only after
			// the deduction succeeds; the log records the count the slot will bring.
			if (!Currency.HasEnough(owner, price))
			{
				CurrencyManager.instance.PlayNotEnoughCurrency(price);
				return false;
			}

			if (!Currency.DecreaseCurrency(owner, price, 1, "ItemBag.BuyBonusSlot", string.Empty,
				"ItemBag", this.debugInfo,
				"Price", price.ToString(),
				"SlotCount", (bonusSlotCount + 1).ToString()))
			{
				return false;
			}

			bonusSlotCount++;
			return true;
		}

		void OnConfirmBuyBonusSlot(NorneFen.UI.DialogBase dlg, object arg)
		{
			// The dialog stays open when the purchase fails.
			if (BuyBonusSlot(false))
				dlg.CloseDialog();
		}

		#endregion

		//------------------------------------------------------------------------
		public override int GetItemSlotCount(NorneFen.GDK.ItemReferer itemRef)
		{
			// An invalid reference or a non-Item takes no slots.
			var item = itemRef.item as Item;
			if (!itemRef.isValid || !item)
				return 0;

			// 유저의 기본 인벤토리에 추가할 때
			bool isUserItemBag = owner && owner.itemInventory == this;
			// The slot exemption applies only to the owner's own main inventory; other bags use
			// the base count.
			if (isUserItemBag)
			{
				// 인벤토리 슬롯을 차지하지 않는 아이템이면
				if (!item.occupiesInventorySlot)
					return 0;
			}

			return base.GetItemSlotCount(itemRef);
		}
	}	

	//----------------------------------------------------------------------------
	[System.Serializable]
	public class ItemBagFilterCountEntry : NorneFen.GDK.ItemBagFilterCountBase.Entry
	{
		public Character character;
		public Factor factorType;

		public override int maxItemCount
		{
			get 
			{
				// A character factor, when present, replaces the entry's configured maximum.
				if (character && character.factorContainer.HasValue(factorType))
					return (int)character.factorContainer.GetValue(factorType);

				return base.maxItemCount;
			}
		}
	}


	//----------------------------------------------------------------------------
	public class ItemBagFilterCount : ItemBagFilterCountGeneric<ItemBagFilterCountEntry>
	{
	};


	//----------------------------------------------------------------------------
	public class ItemBagFilterCurrency : NorneFen.GDK.ItemBagFilter
	{
		public bool addCharacterGold = true;
		public bool addPlayerCc = true;
		public bool addPlayerMoney = true;

		/// <summary>
		/// Never refuses an item; entrance tickets and currency get itemCount 0 because they will
		/// not take bag space.
		/// </summary>
		public override bool CanAddItem(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item itemInstance, bool stack, bool fullCount, ref int itemCount)
		{
			// 입장권은 인벤토리에 넣지 말자
			ItemTicket ticket = itemInstance as ItemTicket;
			if (ticket)
			{
				switch(ticket.ticketType)
				{
				case TicketType.Entrance:
					itemCount = 0;
					return true;
				}
			}

			// 재화는 인벤토리에 넣지 마라!
			ItemCurrency currency = itemInstance as ItemCurrency;
			if (currency)
			{
				itemCount = 0;
				return true;
			}

			return true;
		}

		/// <summary>
		/// Returning true means the item was consumed into a counter; false lets the bag store it
		/// as a normal item.
		/// </summary>
		public override bool AddItem(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item itemInstance, bool stack, out bool success, System.Action<NorneFen.GDK.Item, int, int> onStacked, string logMessage)
		{
			success = false;

			Character owner = itemBag.owner as Character;
			if (!owner)
				return false;

			// 입장권이면 value를 증가시키고 버린다.
			ItemTicket ticket = itemInstance as ItemTicket;
			if (ticket)
			{
				switch(ticket.ticketType)
				{
				case TicketType.Entrance:
					if (owner.useSystemLog)
						owner.AddSystemLog(NetworkSystemLogLevel.Information, "EntranceTicket.ToTimer", string.Empty, "ChargeCount", owner.entranceTicketTimer.chargeCount.ToString())
							.AddLogValues(ticket, "Item");

					// The ticket's whole count is moved into the timer's charge count and the
					// ticket is emptied.
					owner.entranceTicketTimer.chargeCount += ticket.itemCount;	// 입장권인 경우 
					ticket.itemCount = 0;
					success = true;
					return true;

					// Mastery Ticket은 인벤토리로 가야한다.						
				}
			}
				

			// 재화인지 확인하고, 재화라면 재화로 표시되야할 변수로 옮긴다.
			ItemCurrency currency = itemInstance as ItemCurrency;
			if (currency)
			{
				switch (currency.currencyType)
				{
				case CurrencyType.Gold:
					if (addCharacterGold)
					{
						if (owner.useSystemLog)
							owner.AddSystemLog(NetworkSystemLogLevel.Information, "GoldItem.ToGold", string.Empty, "Gold", owner.gold.ToString())
								.AddLogValues(currency, "Item");

						// The value added is count times scale; for example, 5 gold items with
						// scale 100 add 500 gold.
						owner.gold += (ulong)(currency.itemCount * currency.baseItemScale);
						currency.itemStatus = ItemStatus.Stacked;
						currency.itemCount = 0;
						success = true;
						return true;
					}
					// When gold conversion is turned off, control falls through to return false
					// and the item is stored normally.
					break;

				case CurrencyType.CC:
					// CC and Money need a player on the character; without one the item is stored
					// normally.
					if (addPlayerCc && owner.player)
					{
						if (owner.useSystemLog)
							owner.AddSystemLog(NetworkSystemLogLevel.Information, "CCItem.ToCC", string.Empty, "CC", owner.player.cc.ToString())
								.AddLogValues(currency, "Item");

						owner.player.cc += currency.itemCount * currency.baseItemScale;
						currency.itemStatus = ItemStatus.Stacked;
						currency.itemCount = 0;
						success = true;
						return true;
					}
					break;

				case CurrencyType.Money:
					if (addPlayerMoney && owner.player)
					{
						if (owner.useSystemLog)
							owner.AddSystemLog(NetworkSystemLogLevel.Information, "MoneyItem.ToMoney", string.Empty, "Money", owner.player.money.ToString())
								.AddLogValues(currency, "Item");
						
						owner.player.money += currency.itemCount * currency.baseItemScale;
						currency.itemStatus = ItemStatus.Stacked;
						currency.itemCount = 0;
						success = true;
						return true;
					}
					break;
				}
			}

			return false;
		}

		public override bool SetItem(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item itemInstance, int index, out NorneFen.GDK.Item oldItem, out bool success)
		{
			oldItem = null;
			// The currency and ticket conversion is tried first; only items it does not consume
			// are placed at the index.
			if (AddItem(itemBag, itemInstance, true, out success, null, "Currency.FromSetItem"))
				return true;

			return base.SetItem(itemBag, itemInstance, index, out oldItem, out success);
		}

		public override bool GetItemCount(NorneFen.GDK.ItemBag itemBag, System.Guid templateId, out int itemCount)
		{
			itemCount = 0;

			Character owner = itemBag.owner as Character;
			if (!owner)
				return false;

			// 이 템플릿이 재화인지 확인한다 (ItemCurrency)
			// 반드시 Scale을 고려하여 아이템 수를 계산한다.			
			Item item = ItemManager.instance ? ItemManager.instance.GetTemplate(templateId) as Item : null;
			if (!item)
				return false;

			// 입장권이면 value를 고려한다.
			ItemTicket ticket = item as ItemTicket;
			if (ticket)
			{
				switch (ticket.ticketType)
				{
				case TicketType.Entrance:
					itemCount = owner.entranceTicketTimer.chargeCount;
					return true;
				}
			}

			ItemCurrency currency = item as ItemCurrency;
			if (currency)
			{
				switch (currency.currencyType)
				{
				case CurrencyType.Gold:
					// Integer division truncates: 250 gold with scale 100 reports 2 items. Unlike
					// AddItem, gold here does not check addCharacterGold.
					itemCount = (int)(owner.gold / (ulong)currency.baseItemScale);
					return true;

				case CurrencyType.CC:
					if (addPlayerCc && owner.player)
					{
						itemCount = owner.player.cc / currency.baseItemScale;
						return true;
					}
					break;

				case CurrencyType.Money:
					if (addPlayerMoney && owner.player)
					{
						itemCount = owner.player.money / currency.baseItemScale;
						return true;
					}
					break;
				}
			}

			return base.GetItemCount(itemBag, templateId, out itemCount);
		}

		public override bool ChangeItemCount(NorneFen.GDK.ItemBag itemBag, System.Guid templateId, int itemCount)
		{
			Character owner = itemBag.owner as Character;
			if (!owner)
				return false;

			Item item = ItemManager.instance ? ItemManager.instance.GetTemplate(templateId) as Item : null;
			if (!item)
				return false;

			// 입장권이면 value를 고려한다.
			ItemTicket ticket = item as ItemTicket;
			if (ticket)
			{
				switch (ticket.ticketType)
				{
				case TicketType.Entrance:
					// itemCount is applied as a change, not a new total, for tickets and for each
					// currency below.
					owner.entranceTicketTimer.chargeCount = owner.entranceTicketTimer.chargeCount + itemCount;
					return true;
				}
			}

			ItemCurrency currency = item as ItemCurrency;
			if (currency)
			{
				switch (currency.currencyType)
				{
				case CurrencyType.Gold:
					// The change is scaled the same way as on add: 3 items with scale 100 change
					// gold by 300.
					owner.gold += (ulong)(itemCount * currency.baseItemScale);
					return true;

				case CurrencyType.CC:
					if (addPlayerCc && owner.player)
					{
						owner.player.cc += itemCount * currency.baseItemScale;
						return true;
					}
					break;

				case CurrencyType.Money:
					if (addPlayerMoney && owner.player)
					{
						owner.player.money += itemCount * currency.baseItemScale;
						return true;
					}
					break;
				}
			}

			return base.ChangeItemCount(itemBag, templateId, itemCount);
		}
	}

	//----------------------------------------------------------------------------
	public class ItemBagFilterTrash : NorneFen.GDK.ItemBagFilter
	{
		public override bool CanAddItem(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item itemInstance, bool stack, bool fullCount, ref int itemCount)
		{
			Item item = itemInstance as Item;
			bool isTrashBag = (itemBag as ItemBag).isTrashBag;

			// A trash bag accepts only items that are no longer Normal, and any other bag only
			// Normal ones; both mismatches are logged and refused.
			if (isTrashBag)
			{
				if (item.itemStatus == ItemStatus.Normal)
				{
					LogMon.LogError("ItemBagFilterTrash.CanAddItem() error : trying to add Normal Item (" + item.debugInfo + ") to ItemBag (" + itemBag.debugInfo + ") !!!");
					return false;
				}
			}
			else
			{
				if (item.itemStatus != ItemStatus.Normal)
				{
					LogMon.LogError("ItemBagFilterTrash.CanAddItem() error : trying to add destroyed Item (" + item.debugInfo + ") to ItemBag (" + itemBag.debugInfo + ") !!!");
					return false;
				}
			}

			return true;
		}

		public override bool AddItem(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item itemInstance, bool stack, out bool success, System.Action<NorneFen.GDK.Item, int, int> onStacked, string logMessage)
		{
			bool isTrashBag = (itemBag as ItemBag).isTrashBag;
			if(isTrashBag)
			{
				// 만약 Trash에 들어가야한다면 '기존에 있던게 나가야한다!'
				while (itemBag.emptySlots <= 0)
				{
					Item item = itemBag.GetItem(itemBag.maxSlotCount - 1) as Item;
					if (!item)
					{
						LogMon.LogError("ItemBagFilterTrash.AddItem() error : ItemBag.GetItem() failed Item (" + itemInstance.debugInfo + "), ItemBag (" + itemBag.debugInfo + ") !!!");
						// Stops the loop if the last slot holds no Item, since deleting nothing
						// would never free a slot.
						break;
					}

					// 그냥 삭제해 버린다. 아이템을 진짜 삭제하거나 Trash로 보낸다.
					item.DeleteNetworkData(
						true, 
						itemBag.owner, NetworkSystemLogLevel.Information, 
						"TrashBag.Delete", string.Empty);
				}
			}

			// Always returns false, so the bag goes on to add the item normally once space has
			// been made.
			success = false;
			return false;
		}
	}

	//----------------------------------------------------------------------------
	[System.Serializable]
	public class ItemDropData : ItemSpawnData
	{
		// Dynamic Value		
		[JsonProperty]
		public int enchantLevel = 0;

		/// <summary>
		/// The runtime drop values are not serialized, and Clear resets only them, leaving
		/// enchantLevel as it is.
		/// </summary>
		[System.NonSerialized]
		public float resultDropRate = 0f;
		[System.NonSerialized]
		public float randomDropValue = 0f;

		public void Clear()
		{
			resultDropRate = 0f;
			randomDropValue = 0f;
		}
	}
}
