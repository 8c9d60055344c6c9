/*
 * Item storage that is networked as template sub-data. SetItem returns the displaced item through
 * an out parameter, and AddItem and RemoveItem report success as bool.
 */
using NorneFen;
using NorneFen.Network;
using UnityEngine;

namespace NorneFen.GDK
{
	public interface IItemContainer : ITemplateInstanceSubData, INetworkDataContainer
	{
		bool useItemContainerIndex { get; }

		Item GetItem(int index);
		bool SetItem(Item item, int index, out Item oldItem);

		bool AddItem(Item item);
		bool RemoveItem(Item item);

		void LoadedItem(Item item);
	}
}
