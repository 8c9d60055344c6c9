/*
 * Shows a detail dialog for one item and keeps one shared static instance, which OpenDialog reuses
 * or creates. Assigning item moves the dialog's removal, count and status subscriptions to the new
 * item and calls RefreshDialog. RefreshDialog recomputes every observable button flag, price and
 * factor string from the item's type, bag and owner and the scene options, then rebuilds the
 * drop-box preview. Most click handlers return early unless the owner is D.selfCharacter, and many
 * close the dialog after acting. Closing unsubscribes events, destroys the item widget, clears the
 * static instance and sets item to null.
 */
using NorneFen;
using NorneFen.Network;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NorneFen.GDK;
using NorneFen.UI;


namespace TORRILIO
{
public class UIDlgItemDetail : DlgCommon
{
	/// <summary>
	/// Set by OpenDialog, or in Awake when empty; OnCloseDialog clears it only when it still points
	/// to this dialog.
	/// </summary>
	public static UIDlgItemDetail instance { get; private set; }
	
	public List<UIBtnOpenHelp> helpButtons = new List<UIBtnOpenHelp>();
	/// <summary>
	/// When non-empty, the item setter builds one UIItem from this template under itemParent and
	/// reuses it for later items until the dialog closes.
	/// </summary>
	public string uiTemplateType = string.Empty;

	public GameObject itemTooltip;
	public GameObject factorObject;		//컨텐츠가 동적으로 변할수 있는 팩터 정보 오브젝트로, 다이얼로그 오픈해서 컨텐츠 등이 생성될 때. 사이즈 계산을 다시하기 위해

	public Tweener tweenerRefresh;

	/// <summary>
	/// RefreshDialog points this at item and calls RefreshInfo; RefreshFactorStrings then copies
	/// its statsTotal and statsDiff.
	/// </summary>
	[DataObservable] public ItemInfo itemInfo = new ItemInfo();

	[DataObservable] public bool showTemplateInfo
	{
		get => mShowTemplateInfo;
		set => this.CheckUpdateData(nameof(showTemplateInfo), ref mShowTemplateInfo, value);
	}
	bool mShowTemplateInfo = false;
	
	[DataObservable] public Item item
	{
		get => mItem;
		set
		{
			var oldItem = mItem;
			// Returns when CheckUpdateData reports no change, so assigning the same item again
			// does no widget or refresh work.
			if (!this.CheckUpdateData(nameof(item), ref mItem, value))
				return;

			// Once closeCalled is set, an assignment only stores the value and skips the widget,
			// subscription and refresh steps below.
			if (closeCalled)
				return;

			if (!string.IsNullOrEmpty(uiTemplateType) && !mUiItem)
				mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiTemplateType, itemParent);
			if (mUiItem)
				mUiItem.item = item;

			// Each new item starts by comparing against slot 1 and in instance mode. The enchant
			// level is copied into the field directly, bypassing the enchantLevel setter's
			// notifications; RefreshDialog's UpdateData pushes it later.
			diffWithSlot2 = false;

			showTemplateInfo = false;

			mEnchantLevel = item ? item.enchantLevel : 0;

			OnChangedItem(oldItem);
		}
	}
	Item mItem;
	/// <summary>
	/// Filled by RefreshDialog with the item now in the slot being compared (equipSlot2 when
	/// diffWithSlot2); null in every other case.
	/// </summary>
	[System.NonSerialized] [DataObservable] public Item equippedItem;
	
	// Product Properties
	public ItemEquipment itemEquipment => item as ItemEquipment;
	[DataObservable] public bool isEquipmentItem => itemEquipment;
	/// <summary>
	/// False for an item whose instanceId is the empty Guid, which makes RefreshDialog switch to
	/// template display.
	/// </summary>
	[DataObservable] public bool validItemInstance => item && item.instanceId != System.Guid.Empty;
	[DataObservable] public string templateItemName => item ? ItemManager.instance.GetItemDisplayname(item.templateName, item.itemGrade, item.displayEnchant) : string.Empty;

	[DataObservable]
	public int enchantLevel
	{
		get => mEnchantLevel;
		set
		{
			// The template factor and option strings both read enchantLevel, so both are re-sent
			// when it changes.
			if (!this.CheckUpdateData(nameof(enchantLevel), ref mEnchantLevel, value))
				return;
			this.UpdateData(nameof(templateFactorString), templateFactorString);
			this.UpdateData(nameof(templateOptionString), templateOptionString);
		}
	}
	int mEnchantLevel = 0;
	[DataObservable] public string templateFactorString => item ? item.GetFactorString(enchantLevel) : string.Empty;
	/// <summary>
	/// Empty unless the item is equipment and an ItemOptionManager instance exists.
	/// </summary>
	[DataObservable] public string templateOptionString => itemEquipment && ItemOptionManager.instance ? ItemOptionManager.instance.GetOptionList(item.itemGrade, itemEquipment.optionType) : string.Empty;
	[DataObservable] public bool showCommonFactor => item && !isEquipmentItem && !showTemplateInfo && !string.IsNullOrEmpty(item.factorString);

	[System.NonSerialized] [DataObservable] public bool hasDropBox = false;
	/// <summary>
	/// Widgets and separators cloned by ShowDropBox, kept so that RefreshDropBox can destroy them
	/// before rebuilding.
	/// </summary>
	List<UIItem> mDropBoxItemList = new List<UIItem>();
	List<Transform> mDropBoxSeparatorList = new List<Transform>();

	[System.NonSerialized] [DataObservable] public string itemFactorString;
	[System.NonSerialized] [DataObservable] public string totalDiffString;
	[System.NonSerialized] [DataObservable] public string equippedOptionString;

	UIItem mUiItem;

	[DataObservable] public bool showAfterEquip;
	[System.NonSerialized] [DataObservable] public bool showIdentifyButton;
	public LocalizedText equipText;
	[System.NonSerialized] [DataObservable] public bool showEquipButton;
	public LocalizedText equip2Text;
	[System.NonSerialized] [DataObservable] public bool showEquip2Button;
	[System.NonSerialized] [DataObservable] public bool showUnequipButton;
	[System.NonSerialized] [DataObservable] public bool showUseButton;
	[System.NonSerialized] [DataObservable] public bool showOpenButton;
	[System.NonSerialized] [DataObservable] public bool showOpenAllButton;
	[System.NonSerialized] [DataObservable] public bool showPet;
	[System.NonSerialized] [DataObservable] public bool showEnchantButton;
	[System.NonSerialized] [DataObservable] public bool showRecoverButton;
	[System.NonSerialized] [DataObservable] public bool enableRecoverButton;
	[System.NonSerialized] [DataObservable] public string recoveryButtonText;
	[System.NonSerialized] [DataObservable] public bool showSellButton;
	[System.NonSerialized] [DataObservable] public bool showDeleteButton;
	/// <summary>
	/// Chooses which equip slot the stats comparison and equippedItem use; it is reset to false for
	/// each new item.
	/// </summary>
	[System.NonSerialized] [DataObservable] public bool diffWithSlot2;

	[System.NonSerialized] [DataObservable] public Currency identifyPrice = new Currency();
	[System.NonSerialized] [DataObservable] public Currency sellPrice = new Currency();
	/// <summary>
	/// When true, the equip, equip-2 and unequip handlers close the dialog after a successful
	/// action.
	/// </summary>
	[System.NonSerialized] public bool closeOnEquip = true;
	
	public string dropBoxItemTemplate;
	public Transform itemParent, dropBoxItemParent;
	public Transform dropBoxSeparator;

	[EditorButton(nameof(ToggleUnknown))] public bool toggleUnknown;

	/// <summary>
	/// Static scratch list that receives OpenBox results; it is cleared before and after each use,
	/// so nothing carries over between calls.
	/// </summary>
	static List<Item> mTempItemList = new List<Item>();

	[DataObservable] public string slot1Name => itemEquipment ? itemEquipment.equipSlotName : string.Empty;
	[DataObservable] public string slot2Name => itemEquipment ? itemEquipment.equipSlot2Name : string.Empty;
	
	//-------------------------------------------------------
	// Open Dialog

	public static UIDlgItemDetail OpenDialog(Item item)
	{
		// On first open, the item is assigned after the dialog exists and Start does the first
		// refresh. On reuse, the explicit RefreshDialog also covers the same item being passed
		// again, where the setter returns early.
		if (!instance)
		{
			instance = DialogManager.instance.OpenDialog<UIDlgItemDetail>("ItemDetail");
			instance.item = item;
		}
		else
		{
			instance.item = item;
			instance.RefreshDialog();
		}

		return instance;
	}

	//-------------------------------------------------------
	// Event Functions

	protected override void Awake()
	{
		base.Awake();

		if (!instance)
			instance = this;

		// The enchant event is static, so this subscription lasts until OnCloseDialog removes it.
		Item.onChangeEnchant.Add(OnChangeEnchant);

		// The separator acts as a hidden template; ShowDropBox activates the clones it makes from
		// it.
		if (dropBoxSeparator)
			dropBoxSeparator.gameObject.SetActive(false);
	}

	protected override void Start()
	{
		base.Start();
		RefreshDialog();
	}

	protected override void OnCloseDialog()
	{
		base.OnCloseDialog();

		// Unsubscribes before item is cleared at the end, while the reference is still available.
		if (item)
		{
			item.onRemovedInstance.Remove(OnRemoveInstance);
			item.onChangeItemCount.Remove(OnChangeItemCount);
			item.onChangeStatus.Remove(OnChangeItemStatus);
		}
		Item.onChangeEnchant.Remove(OnChangeEnchant);

		if (mUiItem)
		{
			UIManager.Destroy(mUiItem.gameObject);
			mUiItem = null;
		}

		if (instance == this)
			instance = null;

		item = null;
	}

	protected virtual void OnChangedItem(Item oldItem)
	{
		if (tweenerRefresh)
			tweenerRefresh.Play();

		// Detaching from the old item stops its removal, count or status events from refreshing or
		// closing this dialog once it shows another item.
		if (oldItem)
		{
			oldItem.onRemovedInstance.Remove(OnRemoveInstance);
			oldItem.onChangeItemCount.Remove(OnChangeItemCount);
			oldItem.onChangeStatus.Remove(OnChangeItemStatus);
		}

		if (item)
		{
			item.onRemovedInstance.Add(OnRemoveInstance);
			item.onChangeItemCount.Add(OnChangeItemCount);
			item.onChangeStatus.Add(OnChangeItemStatus);
		}

		RefreshDialog();
	}

	protected virtual void OnRemoveInstance(ITemplateInstanceBase removedInstance)
	{
		if (removedInstance == item)
			CloseDialog();
	}

	protected virtual void OnChangeItemCount(NorneFen.GDK.Item _item, int delta)
	{
		RefreshDialog();
	}
	protected virtual void OnChangeItemStatus(NorneFen.GDK.Item _item, ItemStatus oldStatus)
	{
		var item = _item as Item;
		// Closes when an item that was Normal changes status.
		if (item && oldStatus == ItemStatus.Normal)
			CloseDialog();
	}

	protected virtual void OnChangeEnchant(Item enchantedItem)
	{
		if (enchantedItem == item)
			RefreshDialog();
	}

	//-------------------------------------------------------
	// Main Functions

	public void DiffWithSlot1()
	{
		diffWithSlot2 = false;
		RefreshDialog();
	}

	public void DiffWithSlot2()
	{
		diffWithSlot2 = true;
		RefreshDialog();
	}
	
	public void RefreshDialog()
	{
		// A null item closes the dialog, so the code below may dereference item freely.
		if (!item)
		{
			CloseDialog();
			return;
		}

		foreach (var helpButton in helpButtons)
		{
			if (helpButton)
				helpButton.item = item;
		}
		
		// Once set here, template mode stays on until the item setter resets it for a different
		// item.
		if (!validItemInstance)
		{
			// 드랍상자에 들어있을 경우 아이템 템플릿 정보로 보여줌
			showTemplateInfo = true;
		}

		// 이벤트 설정
		var itemEquipments = item.owner ? item.owner.itemEquipments : null;
		var itemDropBox = item as ItemDropBox;
		var itemPet = item as ItemPet;
		var itemUsable = item as ItemUsable;
		var isMainCharacter = item.owner == D.selfCharacter;
		var isInventoryItem = item.itemBag == D.selfCharacter.itemInventory;
		var isTown = D.selfScene && D.selfScene.sceneOptions.isTown;
		// An equipped item counts only when the owner is D.selfCharacter.
		var isEquipped = item.isEquipped && isMainCharacter;

		showIdentifyButton = isInventoryItem && D.selfScene && D.selfScene.sceneOptions.itemIdentifiable && item.isUnknown;

		// Every action flag is reset before the branches, so flags from a previous item never
		// remain.
		showEquipButton = false;
		showEquip2Button = false;
		showUnequipButton = isEquipped;
		showUseButton = false;
		showOpenButton = false;
		showOpenAllButton = false;
		showPet = false;

		equippedItem = null;

		itemInfo.targetItem = item;

		// An unknown item gets no equip, use, open or pet button; only the identify flag above can
		// show for it.
		if (item.isUnknown)
		{
		}
		else if (isInventoryItem)
		{
			// Equip Event
			// 장비 후보 다이얼로그
			// 인벤토리에서 PC를 클릭하려면, 해당 인벤토리가 PC그룹이어야 했기 때문에 인벤토리 소유자가 PC라는 조건도 추가했습니다.
			if (itemEquipment && itemEquipments)
			{
				RefreshEquipButtons();

				equippedItem = itemEquipments.GetItem(diffWithSlot2 ? itemEquipment.equipSlot2 : itemEquipment.equipSlot) as Item;
			}
			// Open Box Event
			// 드랍 상자
			else if (itemDropBox)
			{
				showOpenButton = true;

				// For example, a stack of 3 boxes shows both Open and Open All, while a single box
				// shows only Open.
				if (item.itemCount > 1)
					showOpenAllButton = true;
			}

			// 아이템 사용 이벤트
			if (itemUsable && itemUsable.usableInInventory)
				showUseButton = true;

			if (itemPet)
				showPet = true;
		}
		else if (isEquipped && itemPet)
		{
			showPet = true;
		}

		// Runs after equippedItem and diffWithSlot2 are settled, so the comparison uses the chosen
		// slot.
		itemInfo.RefreshInfo(string.Empty, true, diffWithSlot2);
		
		// Show After Equip Option
		// 장비 착용시 능력치 표시
		showAfterEquip = itemEquipment && !itemEquipment.isEquipped;
		
		// Enchant and Recover appear only in town, for items in the inventory or equipped, and
		// never while the identify button is showing.
		showEnchantButton = isTown && (isInventoryItem || isEquipped) && !showIdentifyButton && item.isEnchantable;
		
		showRecoverButton = isTown && (isInventoryItem || isEquipped) && !showIdentifyButton && item.isUnfixable;
		// Recovery has a limit of 1: a count of 0 enables the button and reads "(0/1)", while a
		// count of 1 disables it and reads "(1/1)".
		enableRecoverButton = item.recoveryCount < 1;
		recoveryButtonText = string.Format("{0} ({1}/{2})", LocalizationManager.instance.Get("Dialog/Item/Button/Recover"), item.recoveryCount, 1);
		
		showSellButton = isInventoryItem;
		showDeleteButton = AppManager.debugMode;

		// Prices scale with the stack, so a per-item price of 50 on 3 items shows 150.
		identifyPrice.CopyFrom(item.identifyPrice);
		identifyPrice.currencyCount *= item.itemCount;

		sellPrice.CopyFrom(item.sellPrice);
		sellPrice.currencyCount *= item.itemCount;
		
		// Factor strings read itemInfo only after RefreshInfo has run. RefreshDropBox may still
		// hide the Open button, and UpdateData then pushes all values at once.
		RefreshFactorStrings();
		RefreshDropBox();
		this.UpdateData();
		
		StartCoroutine(ProcessRefreshDialog());
	}

	IEnumerator ProcessRefreshDialog()
	{
		// Waits until the end of the frame so this refresh's content exists, then cycles
		// factorObject's active state.
		yield return new WaitForEndOfFrame();
		if (factorObject)
		{
			factorObject.SetActive(false);
			factorObject.SetActive(true);
		}		
	}
	
	public void RefreshFactorStrings()
	{
		itemFactorString = itemInfo.statsTotal;
		totalDiffString = itemInfo.statsDiff;
	}

	public void RefreshEquipButtons()
	{
		var itemEquipments = item.owner ? item.owner.itemEquipments : null;
		var isInventoryItem = item.itemBag == D.selfCharacter.itemInventory;

		// Parsed as (isInventoryItem && itemEquipments) ? isEquippable : false.
		showEquipButton = isInventoryItem && itemEquipments ? item.isEquippable : false;

		showEquip2Button = false;

		if (showEquipButton)
		{
			// '반지1'(Ring1) 슬롯은 '펜타클'(3)에 해당함
			// '반지2'(Ring2) 슬롯은 '룬방패'(4)에 해당함
			if (item.itemEquipSlot == EquipSlot.Ring1 && itemEquipments.GetItem(EquipSlot.Ring1) != null && itemEquipments.GetItem(EquipSlot.Ring2) != null)
			{
				showEquip2Button = true;

				if (equipText)
				{
					equipText.postfixList.Clear();
					equipText.postfixList.Add("Dialog/Item/EquipLeft");
					equipText.Refresh();
				}
				if (equip2Text)
				{
					equip2Text.postfixList.Clear();
					equip2Text.postfixList.Add("Dialog/Item/EquipRight");
					equip2Text.Refresh();
				}
			}
			else
			{
				showEquip2Button = false;

				if (equipText)
				{
					equipText.postfixList.Clear();
					equipText.Refresh();
				}
				if (equip2Text)
				{
					equip2Text.postfixList.Clear();
					equip2Text.Refresh();
				}
			}
		}
	}

	public void RefreshDropBox()
	{
		// Old clones are destroyed on every refresh, including when this method returns early
		// below.
		for (int i = 0; i < mDropBoxItemList.Count; i++)
		{
			UIManager.Destroy(mDropBoxItemList[i].gameObject);
		}
		mDropBoxItemList.Clear();

		for (int i = 0; i < mDropBoxSeparatorList.Count; i++)
		{
			UIManager.Destroy(mDropBoxSeparatorList[i].gameObject);
		}
		mDropBoxSeparatorList.Clear();

		hasDropBox = false;

		// Without a template or parent, no preview is built and the Open button is left as
		// RefreshDialog set it.
		if (string.IsNullOrEmpty(dropBoxItemTemplate) || !dropBoxItemParent)
			return;

		if (item.itemDropList != null)
		{
			foreach (var itemDrop in item.itemDropList)
				ShowDropBox(itemDrop);
		}

		// Open stays visible only when at least one drop group was shown.
		if (!hasDropBox)
			showOpenButton = false;
	}

	void ShowDropBox(ItemDrop itemDrop)
	{
		// hasDropBox is false on the first group, so separators fall only between consecutive
		// groups.
		if (hasDropBox && dropBoxSeparator)
		{
			var go = ObjectCacheManager.instance.InstantiateComponent<Transform>(dropBoxSeparator, dropBoxItemParent);
			go.gameObject.SetActive(true);
			mDropBoxSeparatorList.Add(go);
		}

		hasDropBox = true;

		// The first pass sums the rates of exactly the entries the second pass displays, using the
		// same skip rule, so the displayed shares add up to 1.
		var totalSpawnRate = 0f;

		for (int i = 0; i < itemDrop.spawnDataList.Count; i++)
		{
			var data = itemDrop.spawnDataList[i];
			// An entry is skipped when it has no item, a zero rate, or a count range of (0,0).
			if (!data.item || data.spawnRate == 0f || data.itemCount.x == 0f && data.itemCount.y == 0f)
				continue;
			totalSpawnRate += data.spawnRate;
		}

		for (int i = 0; i < itemDrop.spawnDataList.Count; i++)
		{
			var data = itemDrop.spawnDataList[i];
			if (!data.item || data.spawnRate == 0f || data.itemCount.x == 0f && data.itemCount.y == 0f)
				continue;

			var uiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(dropBoxItemTemplate, dropBoxItemParent);
			if (uiItem)
			{
				uiItem.item = data.item as Item;
				uiItem.enchantLevel = data.enchantLevel;
				// Equal bounds of 3 and 3 show "(3)"; bounds 1 and 5 show "(1-5)". N0 adds group
				// separators.
				uiItem.customText = data.itemCount.x == data.itemCount.y ? ("(" + data.itemCount.x.ToString("N0") + ")") : ("(" + data.itemCount.x.ToString("N0") + "-" + data.itemCount.y.ToString("N0") + ")");
				// For ItemDiceType.Each each entry's spawnRate is shown as its own chance;
				// otherwise it is its share of the summed rates, e.g. rates 1, 1 and 2 show as
				// 0.25, 0.25 and 0.5.
				uiItem.dropRate = itemDrop.diceType == ItemDiceType.Each ? data.spawnRate : data.spawnRate / totalSpawnRate;
				mDropBoxItemList.Add(uiItem);
			}
		}
	}
	
	//-------------------------------------------------------
	// On Click Events

	public void OnClickEquip()
	{
		// 장착하기 버튼을 누릅니다.
		if (!item || !item.isEquippable || item.isUnknown)
			return;

		var owner = item.owner;
		if (!owner || !owner.itemInventory || !owner.itemEquipments)
			return;

		if (owner != D.selfCharacter)
			return;

		var itemEquipments = owner.itemEquipments;

		var equipSlot = itemEquipment.equipSlot;

		// '반지1'(Ring1) 슬롯은 '펜타클'(3)에 해당함
		// '반지2'(Ring2) 슬롯은 '룬방패'(4)에 해당함
		// '뽑아든 아이템이 반지이고 반지 슬롯 1번에 반지가 있고 2번에 반지가 없을 경우, 새로 뽑아든 반지를 반지 슬롯 2번에 착용하도록 합니다.
		if (equipSlot == EquipSlot.Ring1 && itemEquipments.GetItem(EquipSlot.Ring1) && itemEquipments.GetItem(EquipSlot.Ring2) == null)
			equipSlot = EquipSlot.Ring2;

		NorneFen.GDK.Item unequippedItem;
		owner.itemEquipments.EquipItem(equipSlot, item, out unequippedItem);
	
		// Any item pushed out of the slot goes back to the owner's inventory.
		if (unequippedItem)
		{
			owner.itemInventory.AddItem(unequippedItem);
		}

		if (closeOnEquip)
		{
			CloseDialog();
		}
	}

	public void OnClickEquip2()
	{
		// 장착하기2 버튼을 누릅니다.
		// 가지고 있는 '펜타클'(3)이나 '룬방패'(4) 가 2개일 경우(=반지1, 반지2일 경우)에만 표시
		// 그리고 버튼을 노출시킵니다.
		if (!item || !item.isEquippable || item.isUnknown)
			return;

		var owner = item.owner;
		if (!owner || !owner.itemInventory || !owner.itemEquipments)
			return;

		if (owner != D.selfCharacter)
			return;

		var itemEquipments = owner.itemEquipments;

		// 2번 슬롯에 아이템을 장착합니다
		var equipSlot = itemEquipment.equipSlot;

		NorneFen.GDK.Item unequippedItem;
		// Always targets Ring2, whatever the item's own slot is.
		owner.itemEquipments.EquipItem(EquipSlot.Ring2, item, out unequippedItem);
		// The displaced item is force-added to the inventory only when it has no container.
		if (unequippedItem && unequippedItem.itemContainer == null)
		{
			owner.itemInventory.AddItemForce(unequippedItem, false, null);
		}

		if (closeOnEquip)
		{
			CloseDialog();
		}
	}

	public void OnClickUnequip()
	{
		// 장착해제 버튼을 누릅니다.
		var character = item.owner;
		if (!character || !character.itemInventory)
			return;

		// Needs at least one free inventory slot; otherwise it shows a popup and leaves the item
		// equipped.
		if (character.itemInventory.emptySlots <= 0)
		{
			UIManager.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
			return;
		}

		if (character != D.selfCharacter)
			return;

		if (item.isEquipped)
		{
			character.itemEquipments.UnequipItem(item);
			character.itemInventory.AddItem(item);

			if (closeOnEquip)
			{
				CloseDialog();
			}
		}
	}

	public void OnClickIdentify()
	{
		if (item.owner != D.selfCharacter)
			return;

		Item resultItem;
		// Identifying can yield a different item: no result closes the dialog, a pet result closes
		// it, and any other result becomes the shown item.
		item.IdentifyItem(out resultItem);

		if (!resultItem)
			CloseDialog();
		else if (resultItem != this)
		{
			var itemPet = resultItem as ItemPet;
			if (itemPet)
				CloseDialog();
			else
			{
				// 감정하면 원본 아이템은 사라지고 다른 아이템이 생성되기 때문에
				// 해당하는 아이템으로 갱신해준다

				item = resultItem;
				RefreshDialog();
			}
		}
	}

	public void OnClickUse()
	{
		if (item.owner != D.selfCharacter)
			return;

		var result = false;
		var itemUsable = item as ItemUsable;

		if (itemUsable && itemUsable.usableInInventory)
		{
			// Closes only when the use succeeded and the stack has reached 0.
			result = itemUsable.UseItem(true);

			if (result && itemUsable.itemCount == 0)
				CloseDialog();
		}
	}

	public void OnClickOpen()
	{
		if (item.owner != D.selfCharacter)
			return;

		var itemDropBox = item as ItemDropBox;

		mTempItemList.Clear();
		// Opens one box into the box's own bag and closes the dialog when the last box is used up.
		if (itemDropBox && itemDropBox.OpenBox(1, itemDropBox.itemBag, mTempItemList) && itemDropBox.itemCount == 0)
			CloseDialog();
		mTempItemList.Clear();
	}

	public void OnClickOpenAll()
	{
		if (item.owner != D.selfCharacter)
			return;

		var itemDropBox = item as ItemDropBox;

		mTempItemList.Clear();
		// Opens the whole stack at once by passing the current itemCount.
		if (itemDropBox && itemDropBox.OpenBox(itemDropBox.itemCount, itemDropBox.itemBag, mTempItemList) && itemDropBox.itemCount == 0)
			CloseDialog();
		mTempItemList.Clear();
	}

	public void OnClickPet()
	{
		if (item.owner != D.selfCharacter)
			return;

		var itemPet = item as ItemPet;

		if (itemPet)
		{
			// Closes this dialog first, then hands the pet to the MagicDoll dialog.
			CloseDialog();
			var dlg = DialogManager.instance.OpenDialog<UIDlgMagicDoll>("MagicDoll");
			dlg.petItem = itemPet;
		}
	}

	public void OnClickEnchant()
	{
		if (item.owner != D.selfCharacter)
			return;

		// Keeps item in a local because OnCloseDialog sets item to null.
		var tempItem = item;
		CloseDialog();

		var itemSkill = tempItem as ItemSkill;
		if (itemSkill)
		{
			var skillDlg = DialogManager.instance.OpenDialog<UIDlgSkill>("Skill");
			// Skill items go to the Skill dialog's tab at index 1; every other item goes to the
			// enchant dialog as its source.
			skillDlg.toggleTabs.ActivateTab(1);
			skillDlg.selectedItem = itemSkill;
		}
		else
		{
			var dlg = DialogManager.instance.OpenDialog<UIDlgEnchantItem>("EnchantItem");
			dlg.uiEnchantItem.sourceItem = tempItem;
			dlg.itemBagType = UIDlgEnchantItem.ItemBagType.Ingredient;
		}
	}

	public void OnClickSell()
	{
		if (item.owner != D.selfCharacter)
			return;

		// Selling is handed off to the separate SellItem dialog.
		var dlg = DialogManager.instance.OpenDialog<UIDlgSellItem>("SellItem");
		dlg.item = item;
	}

	void OnClickConfirmSell(DialogBase dlg, object arg)
	{
		if (item.owner != D.selfCharacter)
			return;

		// Closes only when SellItem reports success.
		if (item.SellItem(0))
		{
			CloseDialog();
		}
	}

	public void OnClickDelete()
	{
		// Has no owner check, unlike the other handlers; its button is shown only when
		// AppManager.debugMode is set.
		if (item)
			item.DeleteNetworkData(true, D.selfCharacter, NetworkSystemLogLevel.Debug, "Debug.Item.Delete", string.Empty);
	}

	public void ToggleUnknown()
	{
		// 디버그용.
		if (item)
			item.isUnknown = !item.isUnknown;
		// Refreshing recomputes the unknown branch and the identify button after the flag flips.
		RefreshDialog();
	}

}
}
