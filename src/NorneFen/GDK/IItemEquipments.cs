/*
 * Slot-based equipment layered on an item container and an object container. Slots are addressed
 * by int index or by string name in paired overloads, and EquipItem hands back the displaced item
 * through an out parameter. Per-slot Action<string, Item, Item> handlers have the same signature
 * as onChangeEquipments.
 */
using System;
using NorneFen;
using NorneFen.Network;
using UnityEngine;

namespace NorneFen.GDK
{
	public interface IItemEquipments : IItemContainer, IObjectContainerBase
	{
		EventDelegates3<string, Item, Item> onChangeEquipments { get; }

		string equipName { get; }
		
		string[] allSlots { get; }
		int slotCount { get; }

		Character owner { get; set; }
		
		void RegisterDelegate(string slotName, Action<string, Item, Item> onChangeEquipment);
		void UnregisterDelegate(string slotName, Action<string, Item, Item> onChangeEquipment);

		bool IsEquippable(int slotIndex, Item itemInstance);
		bool IsEquippable(string slotName, Item itemInstance);
		
		bool EquipItem(int slotIndex, Item itemInstance, out Item unequippedItem);
		bool EquipItem(string slotName, Item itemInstance, out Item unequippedItem);

		Item UnequipItem(int slotIndex);
		Item UnequipItem(string slotName);
		/// <summary>
		/// This overload takes the item itself rather than a slot, and reports bool instead of
		/// returning the item.
		/// </summary>
		bool UnequipItem(Item itemInstance);
		void UnequipAllItems();

		bool HasSlot(int slotIndex);
		bool HasSlot(string slotName);

		Item GetItem(string slotName);
		
		void LoadItems();
		void UnloadItems();
	}
}
