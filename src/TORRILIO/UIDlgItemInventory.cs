/*
 * Runs the character inventory dialog. On Start it links the equipment and HP/MP shortcut slots to
 * the character and builds a 3D preview copy of the character, and that copy is rebuilt on every
 * equipment change. Sell mode turns first-bag clicks into toggles on itemsToSell, which the second
 * bag shows. RefreshSellBag then recomputes the gold, money and CC totals and publishes them to
 * bound data. OnClickSell sells the queued items and reports the gold gained. OnCloseDialog undoes
 * the Start wiring, destroys the preview and clears the slots.
 */
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;
using NorneFen.Util;

namespace TORRILIO
{
	public class UIDlgItemInventory : UIDlgItemBag
	{
		/// <summary>
		/// Set in Awake and cleared on close only while it still refers to this dialog, so closing
		/// an older dialog does not wipe a newer one's reference.
		/// </summary>
		public static UIDlgItemInventory instance { get; private set; }

		public UIShortcutSlots shortcutSlotHP;
		public UIShortcutSlots shortcutSlotMP;
		
		public UIEquipSlot[] equipSlots = new UIEquipSlot[0];
		
		// Sell Window
		[DataObservable]
		public bool isSellMode = false;
		public GameObject sellWindow;
		
		/// <summary>
		/// Items queued for sale, which IsInList2 reports to the second bag. Adding by click stops
		/// once the count reaches uiItemBag2.visibleSlots.
		/// </summary>
		public List<Item> itemsToSell = new List<Item>();
		
		[DataObservable]
		public Currency sellPricesGold = new Currency();
		[DataObservable]
		public Currency sellPricesMoney = new Currency();
		[DataObservable]
		public Currency sellPricesCc = new Currency();

		/// <summary>
		/// Scratch lists reused by ProcessRefresh3D for GetComponentsInChildren, cleared before and
		/// after each use.
		/// </summary>
		List<ItemSkinned> mSkinnedItems = new List<ItemSkinned>();
		List<Renderer> mActorRenderers = new List<Renderer>();
		List<ParticleSystem> mTempParticleSystems = new List<ParticleSystem>();

		public UI3DRenderer ui3DRenderer;
		public Transform characterParent;
		protected ActorRes mCharacterRes;
		/// <summary>
		/// Incremented at the start of each ProcessRefresh3D run. A run resuming after an async
		/// load gives up if the counter has moved, so only the latest run builds the preview.
		/// </summary>
		int mRefresh3DVersion;

		/// <summary>
		/// Set when ProcessRefresh3D had to load the character's resources itself, so they can be
		/// unloaded again while the actor is not in a scene.
		/// </summary>
		public bool unload3DOnClose { get; set; }

		List<Item> mTempItems = new List<Item>();

		protected override void Awake()
		{
			instance = this;
			
			base.Awake();

			itemBag2Type = ItemBagType.ItemInventory;
			
			// Each total gets a fixed currency type matching the three cases summed in
			// RefreshSellBag.
			sellPricesGold.currencyType = CurrencyType.Gold;
			
			sellPricesMoney.currencyType = CurrencyType.Money;
			
			sellPricesCc.currencyType = CurrencyType.CC;
		}

		protected override void Start()
		{
			base.Start();

			// Without a character nothing is linked and no preview is built.
			if (character)
			{
				foreach (UIEquipSlot slot in equipSlots)
				{
					if (slot)
					{
						slot.itemEquipments = character.itemEquipments;
						
						slot.onClickSlot.Add(OnClickEquipSlot);
					}
				}

				if (character.itemEquipments)
				{
					character.itemEquipments.onChangeEquipments.Add(OnChangeEquipments);
				}

				if (shortcutSlotHP)
				{
					shortcutSlotHP.shortcutSlots = character.shortcutSlotsHP;
				}

				if (shortcutSlotMP)
				{
					shortcutSlotMP.shortcutSlots = character.shortcutSlotsMP;
				}
				
				// First preview build; later rebuilds come from OnChangeEquipments.
				StartCoroutine(ProcessRefresh3D());
			}
		}

		protected override void OnCloseDialog()
		{
			base.OnCloseDialog();

			if (character && character.itemEquipments)
			{
				// Removes the handler added in Start so equipment changes stop refreshing a closed
				// dialog.
				character.itemEquipments.onChangeEquipments.Remove(OnChangeEquipments);
			}
			
			if (instance == this)
				instance = null;

			if (unload3DOnClose)
			{
				// Unloads only if the actor is not in a scene, so a character present in the world
				// keeps its resources.
				if (!character.actor.scene)
				{
					character.Unload();
				}
			}
			
			if (mCharacterRes)
			{
				// Destroy character
				ObjectCacheManager.Destroy(mCharacterRes.gameObject);
				mCharacterRes = null;
			}

			foreach (UIEquipSlot slot in equipSlots)
			{
				if (slot)
				{
					slot.ClearSlot(isDestroying);
				}
			}

			if (shortcutSlotHP)
			{
				shortcutSlotHP.Clear(isDestroying);
			}

			if (shortcutSlotMP)
			{
				shortcutSlotMP.Clear(isDestroying);
			}
		}

		protected override bool IsInList2(NorneFen.GDK.Item item)
		{
			// Already being Sold (so it cannot be equipped or destroyed)
			if (itemsToSell.Contains(item as TORRILIO.Item))
				return true;

			return false;
		}

		protected virtual void OnChangeEquipments(string slotName, NorneFen.GDK.Item oldItem, NorneFen.GDK.Item newItem)
		{
			if (uiItemBag)
				uiItemBag.RefreshList();

			StartCoroutine(ProcessRefresh3D());
		}

		protected override void OnClickItemBag1(NorneFen.GDK.UIItemBagItem _bagItem)
		{
			base.OnClickItemBag1(_bagItem);

			UIItemBagItem bagItem = _bagItem as UIItemBagItem;
			if (bagItem.isOverSlot)
				return;

			Item item = bagItem.item;
			if (!item)
				return;
			
			if (isSellMode)
			{
				// Cannot Sell Hunting Bag Items
				if (itemBagType != ItemBagType.ItemInventory)
					return;
				
				// Cannot Sell Currencies
				ItemCurrency itemCurrency = item as ItemCurrency;
				if (itemCurrency)
					return;
				
				// A second click on a queued item removes it. Adding needs a second bag with an
				// item bag and free room: with visibleSlots 20 and 20 queued, further clicks add
				// nothing.
				if (itemsToSell.Contains(item))
				{
					itemsToSell.Remove(item);
					uiItemBag.RemoveSelectedItem(item);
				}
				else if (uiItemBag2 && uiItemBag2.itemBag && itemsToSell.Count < uiItemBag2.visibleSlots)
				{
					itemsToSell.Add(item);
					uiItemBag.AddSelectedItem(item);
				}
				
				// Highlights and totals are refreshed after either branch, even if nothing
				// changed.
				uiItemBag.RefreshSelectedItems();
				
				RefreshSellBag();
			}
			else
			{
				// Outside sell mode the click selects the item for OnClickEquip and opens its
				// detail view.
				selectedItem = item;
				OpenItemDetail(item);
			}
		}
		
		/// <summary>
		/// In sell mode a click in the second bag drops that item from the sale and removes its
		/// highlight in the first bag.
		/// </summary>
		protected override void OnClickItemBag2(NorneFen.GDK.UIItemBagItem bagItem)
		{
			Item item = bagItem.item as TORRILIO.Item;
			if (!item)
				return;

			if (isSellMode)
			{
				itemsToSell.Remove(item);
				
				uiItemBag.RemoveSelectedItem(item);
				uiItemBag.RefreshSelectedItems();
				
				RefreshSellBag();
			}
		}
		
		protected override void OnEndOpenAnimation()
		{
			base.OnEndOpenAnimation();

			if (ui3DRenderer && mCharacterRes)
				ui3DRenderer.RefreshBounds(mCharacterRes.scaledRadius, mCharacterRes.scaledHeight);
		}

		/// <summary>
		/// Rebuilds the second bag and recomputes each total from zero as scaled price times stack
		/// count. For example, two gold items of scaled price 15 with counts 3 and 1 give 60. Other
		/// currency types add nothing. UpdateData then pushes the three totals to bound views.
		/// </summary>
		public void RefreshSellBag()
		{
			uiItemBag2.RebuildList();
			
			sellPricesGold.currencyCount = 0;
			sellPricesMoney.currencyCount = 0;
			sellPricesCc.currencyCount = 0;
			
			for (int i = 0; i < itemsToSell.Count; ++i)
			{
				Item item = itemsToSell[i];
				switch (item.sellPrice.currencyType)
				{
				case CurrencyType.Gold:
					sellPricesGold.currencyCount += item.sellPrice.scaledCurrencyCount * item.itemCount;
					break;
				case CurrencyType.Money:
					sellPricesMoney.currencyCount += item.sellPrice.scaledCurrencyCount * item.itemCount;
					break;
				case CurrencyType.CC:
					sellPricesCc.currencyCount += item.sellPrice.scaledCurrencyCount * item.itemCount;
					break;
				}
			}
			
			this.UpdateData("sellPricesGold", sellPricesGold);
			this.UpdateData("sellPricesMoney", sellPricesMoney);
			this.UpdateData("sellPricesCc", sellPricesCc);
		}
		
		public IEnumerator ProcessRefresh3D()
		{
			int version = ++mRefresh3DVersion;

			if (mCharacterRes)
			{
				// Destroy character
				Destroy(mCharacterRes.gameObject);
			}

			if (!characterParent)
				yield break;
			
			characterParent.ClearChildren();

			if (!character)
				yield break;

			// If the actor has no loaded resource it is loaded here and marked for unloading.
			// After the load and one more frame, the version check lets a refresh started
			// meanwhile take over.
			if (!character.actor.actorRes)
			{
				unload3DOnClose = true;
				yield return character.LoadAsync(true);

				yield return null;

				if (version != mRefresh3DVersion)
					yield break;
			}

			mCharacterRes = Generic.Instantiate(character.actor.actorRes, characterParent, true);
			mCharacterRes.gameObject.SetActive(true);
			
			// Particle systems in the copy, including inactive ones, are switched off so they do
			// not play in the preview.
			mTempParticleSystems.Clear();
			mCharacterRes.GetComponentsInChildren(true, mTempParticleSystems);
			for (int i = 0; i < mTempParticleSystems.Count; ++i)
				mTempParticleSystems[i].gameObject.SetActive(false);
			mTempParticleSystems.Clear();

			mCharacterRes.gameObject.SetActive(true);
			
			mCharacterRes.transform.SetLayer(characterParent.gameObject.layer);
			
			if (ui3DRenderer)
				ui3DRenderer.RefreshBounds(mCharacterRes.scaledRadius, mCharacterRes.scaledHeight);
			
			mActorRenderers.Clear();
			
			mCharacterRes.GetComponentsInChildren(true, mActorRenderers);
			// Each renderer gets new Material copies of its shared materials with
			// ActorRes.hitScaleProperty set to 0. Because they are copies, the source's shared
			// materials stay unchanged.
			for (int i = 0; i < mActorRenderers.Count; i++)
			{
				Material[] materials = mActorRenderers[i].materials;
				for (int j = 0; j < mActorRenderers[i].sharedMaterials.Length; ++j)
				{
					Material material = new Material(mActorRenderers[i].sharedMaterials[j]);
					material.SetFloat(ActorRes.hitScaleProperty.propertyId, 0f);
					
					materials[j] = material;
				}
				mActorRenderers[i].materials = materials;
			}
			
			mActorRenderers.Clear();
			
			mSkinnedItems.Clear();
			
			mCharacterRes.GetComponentsInChildren(true, mSkinnedItems);
			// Every skinned item in the copy is marked as a dummy and pointed at the copy if its
			// parentActorRes refers elsewhere.
			for (int i = 0; i < mSkinnedItems.Count; i++)
			{
				mSkinnedItems[i].isDummy = true;
				
				if (mSkinnedItems[i].parentActorRes != mCharacterRes)
					mSkinnedItems[i].parentActorRes = mCharacterRes;
			}
			
			mSkinnedItems.Clear();

			// Once the copy is built, the same conditional unload as in OnCloseDialog releases a
			// resource this method loaded.
			if (unload3DOnClose)
			{
				if (!character.actor.scene)
				{
					character.Unload();
				}
			}
		}
		
		/// <summary>
		/// Enters sell mode with an empty sale: selections and the queue are cleared, the detail
		/// view closes and RefreshSellBag zeroes the totals.
		/// </summary>
		public void OnClickOpenSell()
		{
			isSellMode = true;
			
			this.UpdateData("isSellMode", isSellMode);
			
			if (sellWindow)
				sellWindow.SetActive(true);
			
			uiItemBag.ClearSelectedItem();
			
			itemsToSell.Clear();
			
			CloseItemDetail();
			
			RefreshSellBag();
		}

		/// <summary>
		/// Leaves sell mode and discards any queued items.
		/// </summary>
		public void OnClickCloseSell()
		{
			isSellMode = false;

			this.UpdateData("isSellMode", isSellMode);
			
			if (sellWindow)
				sellWindow.SetActive(false);
			
			uiItemBag.ClearSelectedItem();

			itemsToSell.Clear();

			RefreshSellBag();
		}

		public void OnClickSell()
		{
			mTempItems.Clear();
			// Works from a copy because sold items are removed from itemsToSell inside the loop.
			for (int i = 0; i < itemsToSell.Count; ++i)
			{
				mTempItems.Add(itemsToSell[i]);
			}
			
			ulong oldGold = character.gold;
			
			for (int i = 0; i < mTempItems.Count; ++i)
			{
				Item item = mTempItems[i];
				// Items whose SellItem returns false stay queued.
				if (item.SellItem())
				{
					itemsToSell.Remove(item);
				}
			}
			
			mTempItems.Clear();
			uiItemBag.RefreshSelectedItems();
			
			// Sell mode closes only when every queued item sold.
			if (itemsToSell.Count == 0)
			{
				OnClickCloseSell();
			}
			
			// Only the change in character.gold is reported. For example, 1500 before and 1740
			// after gives 240, shown with N0 grouping.
			ulong gainedGold = character.gold - oldGold;
			if (gainedGold > 0)
			{
				var dialog = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
				dialog.title = "Dialog/SellItems/Title";
				dialog.text = LocalizationManager.instance.FormatLocalized("Dialog/SellItems/Result", gainedGold.ToString("N0"));

				dialog.item = CurrencyManager.instance.GetCurrencyItem(CurrencyType.Gold);
				dialog.itemCount = (int)gainedGold;
				
				dialog.AddLabelButton("Button/OK");
			}
		}

		/// <summary>
		/// Queues every unknown inventory item not flagged ignoreAutoSell, skipping ones already
		/// queued.
		/// </summary>
		public void OnClickUnknowns()
		{
			if (!character.itemInventory)
				return;
			
			for (int i = 0; i < character.itemInventory.slotCount; ++i)
			{
				Item item = character.itemInventory.GetItem(i) as TORRILIO.Item;
				if (!item || !item.isUnknown)
					continue;
				
				if (item.ignoreAutoSell)
					continue;
				
				if (itemsToSell.Contains(item))
					continue;
				
				itemsToSell.Add(item);
				uiItemBag.AddSelectedItem(item);
			}

			uiItemBag.RefreshSelectedItems();
			
			RefreshSellBag();
		}

		public void OnClickEquip()
		{
			if (!selectedItem)
				return;

			// An unknown item does nothing and keeps the detail view open. Otherwise the item is
			// unequipped or equipped into its template's equipSlot, then the detail view closes.
			if (!selectedItem.isUnknown)
			{
				if (selectedItem.isEquipped)
				{
					// 장착 중이면 해제
					selectedItem.owner.itemEquipments.UnequipItem(selectedItem);
				}
				else if (selectedItem.isEquippable)
				{
					// 장착 가능이면 장착
					NorneFen.GDK.Item oldItem;
					selectedItem.owner.itemEquipments.EquipItem((selectedItem.template as ItemEquipment).equipSlot, selectedItem, out oldItem);
				}

				CloseItemDetail();
			}
		}

		/// <summary>
		/// Opens the detail view for a slot's equipped item. Slots with no equipments or no item do
		/// nothing.
		/// </summary>
		private void OnClickEquipSlot(UIEquipSlot slot)
		{
			var itemEquipments = slot.itemEquipments;
			if (itemEquipments == null)
				return;

			var equippedItem = slot.itemInstance;
			if (!equippedItem)
				return;
			
			OpenItemDetail(equippedItem as TORRILIO.Item);
		}
	}
}
