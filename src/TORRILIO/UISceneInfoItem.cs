/*
 * Shows one item slot. Assigning item sets an icon sprite and the isUnknown flag and forwards the
 * item to a UIItem child, created on first need from the uiItemType template name. With no item,
 * the game object is hidden. Cache reuse clears the item, and return to cache destroys the child
 * as OnDestroy does.
 */
using System;
using UnityEngine;
using NorneFen;
using NorneFen.UI;
using NorneFen.GDK;

namespace TORRILIO
{
public class UISceneInfoItem : DataContainer
{
	Item mItem;

	[NonSerialized]
	[DataObservable]
	public Sprite iconSprite;

	public string uiItemType;

	UIItem mUiItem;

	[NonSerialized]
	[DataObservable]
	public bool isUnknown = true;

	public Item item
	{
		get
		{
			return this.mItem;
		}
		set
		{
			// Equal assignments return early, so RefreshInfo runs only on change.
			if (this.mItem == value) return;

			this.mItem = value;

			RefreshInfo();
		}
	}


	protected virtual void OnDestroy ()
	{
		if (this.mUiItem) {

			UIManager.Destroy(this.mUiItem.gameObject);

			this.mUiItem = null;
		}

		this.mItem = null;
	}

	protected virtual void InstantiateFromCache ()
	{
		// Clears the field without calling RefreshInfo, so the next non-null assignment is seen as
		// a change.
		this.mItem = null;
	}

	protected virtual void OnReturnToCache ()
	{
		OnDestroy();
	}

	public void RefreshInfo ()
	{
		if (!this.mUiItem && !string.IsNullOrEmpty(this.uiItemType)) {

			this.mUiItem = UIManager.instance.InstantiateUiTemplate<UIItem>(this.uiItemType, this.transform);
		}

		if (this.mUiItem) {

			this.mUiItem.item = item;
		}

		if (item) {

			this.iconSprite = item.iconSprite;

			this.isUnknown = false;

			if (!this.gameObject.activeSelf) {

				this.gameObject.SetActive(true);
			}
		}
		else {

			this.iconSprite = null;

			this.isUnknown = true;

			if (this.gameObject.activeSelf) {

				this.gameObject.SetActive(false);
			}
		}

		this.UpdateData();
	}
}
}
