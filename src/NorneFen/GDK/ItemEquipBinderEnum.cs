/*
 * Shows equipped items on an actor: each enum slot with binder data gets a delegate on the
 * character's equipment, and when a slot's item changes its actor resource is loaded and
 * reparented under the slot's anchor while the slot's default object is hidden. Start subscribes
 * and applies current items, OnDestroy unsubscribes the same slots, and RefreshItems reapplies
 * every occupied slot.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorneFen.GDK
{
	[Serializable]
	public class ItemEquipBinderData
	{
		/// <summary>
		/// 아이템 테이블에 아이템이 바인드 되어 있지 아이템의 기본 값
		/// </summary>
		public GameObject defaultObject;
		
		/// <summary>
		/// Attachment point for an equipped item's resource; when unset, the default object's
		/// parent is used instead.
		/// </summary>
		public Transform parent;
	}
	
	public abstract class ItemEquipBinderEnum<TEnum> : ObjectContainerEnum_M<ItemEquipBinderData, TEnum> 
		where TEnum : struct, IComparable, IConvertible, IFormattable
	{
		public ActorResBase actorRes;
		
		public override ItemEquipBinderData NewObject()
		{
			return new ItemEquipBinderData();
		}

		protected virtual void Start()
		{
			// Nothing is registered when the actor or character is missing; slots without binder
			// data are skipped here and in OnDestroy so register and unregister calls pair up.
			if (this.actorRes.actor && this.actorRes.actor.character)
			{
				var itemEquips = this.actorRes.actor.character.itemEquipments;
				if (itemEquips != null)
				{
					for (int i = 0; i < this.enumValues.Length; ++i)
					{
						var equipSlot = this.enumValues.GetValue(i).ToString();
						if (this.GetObjectByIndex(i) == null)
						{
							continue;
						}
						itemEquips.RegisterDelegate(this.enumNames[i], OnChangeEquipment);
						Item item = itemEquips.GetItem(equipSlot);
						if (item )
						{
							// Passing null as the old item applies the already equipped item as if
							// it had just been put on.
							this.OnChangeEquipment(equipSlot, null, item);
						}
					}
				}
				this.RefreshItems();
			}
		}

		protected virtual void OnDestroy()
		{
			if (!this.actorRes || !this.actorRes.actor || !this.actorRes.actor.character)
				return;
			var itemEquips = this.actorRes.actor.character.itemEquipments;
			if (itemEquips != null)
			{
				for (int i = 0; i < this.enumValues.Length; ++i)
				{
					if (this.GetObjectByIndex(i) == null)
					{
						continue;
					}
					itemEquips.UnregisterDelegate(this.enumNames[i], OnChangeEquipment);
				}
			}
		}
		
		private void OnChangeEquipment(string equipSlot, Item oldItem, Item newItem)
		{
			var binderObj = this.GetObjectByIndex(this.enumNameIndexes[equipSlot]) as ItemEquipBinderData;
			if (newItem && newItem.actor)
			{
				newItem.actor.Load();
			}
			
			// old
			
			if (oldItem && oldItem.actor && oldItem.actor.actorRes)
			{
				// The removed item's resource goes back under the item's own transform with its
				// local transform reset before its actor is unloaded.
				oldItem.actor.actorRes.transform.SetParent(oldItem.transform);
				oldItem.actor.actorRes.transform.localPosition = Vector3.zero;
				oldItem.actor.actorRes.transform.localRotation = Quaternion.identity;
				oldItem.actor.actorRes.transform.localScale = Vector3.one;
				oldItem.actor.Unload();
			}
			
			// new
			if (newItem && newItem.actor && newItem.actor.actorRes)
			{
				if (binderObj.defaultObject && binderObj.defaultObject.activeSelf)
				{
					binderObj.defaultObject.SetActive(false);
				}
				if (binderObj.parent)
				{
					newItem.actor.actorRes.transform.SetParent(binderObj.parent);
				} 
				else if (binderObj.defaultObject)
				{
					newItem.actor.actorRes.transform.SetParent(binderObj.defaultObject.transform.parent);
				}
				newItem.actor.actorRes.transform.localPosition = Vector3.zero;
				newItem.actor.actorRes.transform.localRotation = Quaternion.identity;
				newItem.actor.actorRes.transform.localScale = newItem.equipmentScale;
			}
			else if (binderObj.defaultObject && !binderObj.defaultObject.activeSelf)
			{
				// Reshows the default object when the slot is emptied or the new item has no
				// loaded resource.
				binderObj.defaultObject.SetActive(true);
			}
		}

		public void RefreshItems()
		{
			var itemEquips = this.actorRes.actor.character.itemEquipments;
			if (itemEquips != null)
			{
				for (int i = 0; i < this.enumValues.Length; ++i)
				{
					string equipSlot = this.enumValues.GetValue(i).ToString();
					var item = itemEquips.GetItem(i);
					if (item && this.GetObjectByIndex(i) != null)
					{
						this.OnChangeEquipment(equipSlot, null, item);
					}
				}
			}
		}
	}
}
