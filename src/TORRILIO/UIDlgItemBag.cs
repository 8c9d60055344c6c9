/*
 * Base dialog that shows one character's bags in up to two views, uiItemBag and uiItemBag2. Each
 * view is bound to the bag named by itemBagType or itemBag2Type. Start picks the character,
 * defaulting to the player, and chooses the first tab. RefreshItemBag then binds each view to its
 * bag and viewport after closing any open item detail. The detail dialog is opened as a child, and
 * its close callback clears the bag's selection. Subclasses change which items show through
 * IsInList and IsInList2 and react to clicks by overriding the click handlers.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;

namespace TORRILIO
{
public class UIDlgItemBag : DlgItemBag
{
	private Character mCharacter;
	
	public RectTransform inventoryViewport;		// uiItemBag의 뷰포트.
	public RectTransform huntingBagViewport;	// uiItemBag의 뷰포트.
	public RectTransform storageViewport;		// uiItemBag의 뷰포트.

	public bool showHuntingBag = false;
	
	private ItemBagType mItemBagType;
	
	/// <summary>
	/// The second view starts on storage.
	/// </summary>
	private ItemBagType	mItemBag2Type = ItemBagType.Storage;
	public UIItemBag uiItemBag2;

	/// <summary>
	/// Set before base.Start so a refresh triggered from there already binds; until then
	/// RefreshItemBag does nothing.
	/// </summary>
	private bool mStarted;

	[DataObservable]
	public Character character {
		set { this.CheckUpdateData("character", ref this.mCharacter, value); }
		get { return this.mCharacter; }
	}
	
	public bool useItemDetail = true;
	
	public UIItemBag uiItemBag {
		get { return base.uiItemBag as UIItemBag; }
	}

	[DataObservable]
	public ItemBagType itemBagType {
		set {
			if(mItemBagType == value)	return;
			
			mItemBagType = value;

			this.UpdateData("itemBagType", this.itemBagType);
		}
		get { return mItemBagType; }
	}
	
	[DataObservable]
	public ItemBagType itemBag2Type {
		set {
			if(mItemBag2Type == value)	return;
			
			mItemBag2Type = value;

			this.UpdateData("itemBag2Type", this.itemBag2Type);
		}
		get { return mItemBag2Type; }
	}

	[DataObservable]
	public virtual Item selectedItem {
		set {
			// Writes only when the primary view exists and the item differs; without that view the
			// getter returns null.
			if(this.uiItemBag && this.uiItemBag.selectedItem != value) {
				this.uiItemBag.selectedItem = value;

				this.UpdateData("selectedItem", this.selectedItem);
			}
		}
		get { return this.uiItemBag ? this.uiItemBag.selectedItem : null; }
	}
	
	// Events
	// ================================================================================== //
	
	protected override void Awake()
	{
		base.Awake();
		
		if(this.uiItemBag) {
			this.uiItemBag.isInList = this.IsInList;
			this.uiItemBag.onClickItem.Add(OnClickItemBag1);
		}

		if(this.uiItemBag2) {
			this.uiItemBag2.isInList = this.IsInList2;
			this.uiItemBag2.onClickItem.Add(OnClickItemBag2);
		}
	}

	protected override void Start()
	{
		this.mStarted = true;
		base.Start();

		if(!this.character) {
			// 지정된 캐릭터가 없으면 selfCharacter를 선택.
			this.character = D.selfCharacter;

			// selfCharacter도 없으면 예외.
			if(!this.character)	return;
		}

		// Applies only when the first tab is the inventory. Another character's bag opens on the
		// hunting bag. For the player with a hunting bag and showHuntingBag set, being outside
		// town or having any occupied hunting slot also opens it; otherwise the inventory opens.
		// For example, in town with 0 occupied slots the inventory opens.
		if(this.itemBagType == ItemBagType.ItemInventory) {
			if(this.character != D.selfCharacter) {
				// 다른 캐릭터의 아이템 가방을 열었을 땐 ┞획득한 아이템┟부터.
				OnClickHuntingBag();
			} else {
				// 유저의 아이템 가방이 열렸을 때,
				if(this.character.huntingBag && this.showHuntingBag) {
					// 입장하기 전엔 ┞획득한 아이템┟부터, 이미 입장중이면 ┞아이템┟부터.
					if(this.character.actor && this.character.actor.scene && this.character.actor.scene.sceneOptions.isTown == false) {
						OnClickHuntingBag();
					} else if(this.character.huntingBag.occupiedSlots > 0) {
						OnClickHuntingBag();
					} else {
						OnClickItemInventory();
					}
				} else {
					OnClickItemInventory();
				}
			}
		}

		// The tab handlers above already refresh; this call covers the other starting tabs.
		this.RefreshItemBag();
	}
	
	protected override void OnCloseDialog()
	{
		base.OnCloseDialog();
		
		if(UIDlgItemDetail.instance) {
			UIDlgItemDetail.instance.onCloseDialog.Remove(OnCloseItemDetail);
		}
	}
	
	public override void CloseDialog(IEnumerator process, bool closeChildren = true)
	{
		// The item detail is closed before this dialog starts closing.
		if(UIDlgItemDetail.instance)
		{
			UIDlgItemDetail.instance.CloseDialog();
		}
		
		base.CloseDialog(process, closeChildren);
	}
	
	public virtual void RefreshItemBag()
	{
		if(this.mStarted == false)
			return;
		
		this.RefreshItemBag(this.uiItemBag, this.itemBagType);
		this.RefreshItemBag(this.uiItemBag2, this.itemBag2Type);
	}
	
	protected void RefreshItemBag(UIItemBag uiItemBag, ItemBagType itemBagType)
	{
		if(!uiItemBag)	return;

		// Without a character, the view is left with no bag.
		if(!this.character) {
			uiItemBag.itemBag = null;
			return;
		}
		
		this.CloseItemDetail();

		switch(itemBagType) {
		case ItemBagType.ItemInventory:
			// Viewports are swapped only for the primary view, and only when one is set. The trash
			// bag keeps the current viewport.
			if(uiItemBag == this.uiItemBag && this.inventoryViewport) {
				uiItemBag.viewport = this.inventoryViewport;
			}
			
			uiItemBag.itemBag = this.character.itemInventory;
			break;
		case ItemBagType.HuntingBag:
			if(uiItemBag == this.uiItemBag && this.huntingBagViewport) {
				uiItemBag.viewport = this.huntingBagViewport;
			}
			
			uiItemBag.itemBag = this.character.huntingBag;
			break;
		case ItemBagType.Storage:
			if(uiItemBag == this.uiItemBag && this.storageViewport) {
				uiItemBag.viewport = this.storageViewport;
			}
			
			uiItemBag.itemBag = this.character.itemStorage;
			break;

		case ItemBagType.TrashBag:
			uiItemBag.itemBag = this.character.trashBag;
			break;
		}
	}
	
	protected virtual bool IsInList(NorneFen.GDK.Item item)
	{
		return true;
	}
	
	protected virtual bool IsInList2(NorneFen.GDK.Item item)
	{
		return true;	
	}
	
	protected virtual void OnClickItemBag1(NorneFen.GDK.UIItemBagItem _bagItem)
	{
		UIItemBagItem bagItem = _bagItem as UIItemBagItem;
		// A click on an over-slot entry buys a bonus slot for the bag in the primary view.
		if(bagItem.isOverSlot)
		{
			ItemBag itemBag = uiItemBag.itemBag as ItemBag;
			
			itemBag.BuyBonusSlot ();

			return;
		}
	}
	
	protected virtual void OnClickItemBag2(NorneFen.GDK.UIItemBagItem bagItem)
	{
	}

	/// <summary>
	/// Returns null when item detail is off. Otherwise it returns the shared
	/// UIDlgItemDetail.instance rather than the opened dialog.
	/// </summary>
	public virtual UIDlgItemDetail OpenItemDetail(Item selectedItem)
	{
		if(!this.useItemDetail) {
			return null;
		}
		
		DialogBase dlg = selectedItem.OpenItemDetail();
		
		if(dlg) {
			dlg.SetParent(this);
			dlg.onCloseDialog.Add(OnCloseItemDetail);
		}

		return UIDlgItemDetail.instance;
	}
	
	public void CloseItemDetail()
	{
		if(!this.useItemDetail) {
			return;
		}
		
		if(UIDlgItemDetail.instance) {
			// The callback is removed first, so closing from here does not run OnCloseItemDetail.
			UIDlgItemDetail.instance.onCloseDialog.Remove(OnCloseItemDetail);
			UIDlgItemDetail.instance.CloseDialog();
		}
		
		if(UIDlgMagicDoll.instance) {
			UIDlgMagicDoll.instance.CloseDialog();
		}
	}

	protected virtual void OnCloseItemDetail(DialogBase dlg)
	{
		if(UIDlgItemDetail.instance) {
			UIDlgItemDetail.instance.onCloseDialog.Remove(OnCloseItemDetail);
		}
		
		if(this.uiItemBag) {
			// Writes the view directly, so no selectedItem update is published.
			this.uiItemBag.selectedItem = null;
		}
	}
	
	public void OnClickTransferItems()
	{
		this.CloseItemDetail();

		// Transfer runs only for the player's own character.
		if(this.character == D.selfCharacter) {
			// 여기는 self캐릭만 되는걸로.
			this.character.TransferItems();
		}
	}

	public virtual void OnClickItemInventory()
	{
		this.itemBagType = ItemBagType.ItemInventory;
		
		this.RefreshItemBag();
	}
	
	public virtual void OnClickHuntingBag()
	{
		this.itemBagType = ItemBagType.HuntingBag;
		
		this.RefreshItemBag();
	}
	
	public virtual void OnClickTrashBag()
	{
		this.itemBagType = ItemBagType.TrashBag;
		
		this.RefreshItemBag();
	}
}
}
