/*
 * Keeps a registry of named consoles and one bounded, ordered list of console items, each tagged
 * with the names of the consoles it belongs to. Registration is lazy: the first call to a public
 * console or item method registers the inspector-listed simple consoles and then runs the
 * OnInitConsoles hook. Adding an item stamps it with a rising sequence number, tags it, appends
 * it, and trims the oldest items back into the object pool, raising onRemoveItem for each trimmed
 * item and then onAddItem for the new one. Listeners such as UI views follow the list through
 * these events.
 */
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

namespace NorneFen.GDK
{
	public class ConsoleManager : ManagerBase<ConsoleManager>
	{
		//--------------------------------------------------------------------------------
		// Members

		private List<IConsoleItem>						mItemList;
		private Dictionary<string, ConsoleBase>			mConsoleDict = new Dictionary<string, ConsoleBase>();
		private List<ConsoleBase>						mConsoleList = new List<ConsoleBase>();
		private bool									mInit;
		private static System.Text.StringBuilder		sb = new System.Text.StringBuilder();
		private int										mItemSequence = 0;
		
		[EditorButton("AddTestItem", "", "", false, 0f, true, true)]
		public bool										addTestItem;
		[EditorButton("ClearItems", "", "", false, 0f, true, true)]
		public bool										clearItems;

		[AdvancedList("", true)]
		public List<ConsoleSimple>						simpleConsoles = new List<ConsoleSimple>();
		public int										maxItemCount = 500;

		public EventDelegates1<ConsoleBase>				onAddConsole = new EventDelegates1<ConsoleBase>();
		public EventDelegates1<ConsoleBase>				onRemoveConsole = new EventDelegates1<ConsoleBase>();
		public EventDelegates1<IConsoleItem>			onAddItem = new EventDelegates1<IConsoleItem>();
		public EventDelegates1<IConsoleItem>			onRemoveItem = new EventDelegates1<IConsoleItem>();

		//--------------------------------------------------------------------------------
		// Methods		

		protected virtual void OnInitConsoles() { }
		private void InitConsoles()
		{
			// Set before registering so that the AddConsole calls below, which check mInit, do not
			// re-enter InitConsoles.
			mInit = true;

			for (int i = 0; i < simpleConsoles.Count; ++i)
				AddConsole(simpleConsoles[i]);

			OnInitConsoles();
		}

		public bool AddConsole(ConsoleBase console)
		{
			if (!mInit) InitConsoles();

			// Names must be unique; a duplicate is logged and rejected without touching either
			// collection or raising onAddConsole.
			if (mConsoleDict.ContainsKey(console.consoleName))
			{
				LogMon.LogError("ConsoleManager.AddConsole () error : same named console already added (" + console.consoleName + ") !!!");
				return false;
			}
			mConsoleDict.Add(console.consoleName, console);
			mConsoleList.Add(console);

			onAddConsole.Invoke(console);
			return true;
		}

		public ConsoleBase RemoveConsole(string consoleName)
		{
			if (!mInit) InitConsoles();

			ConsoleBase target;
			if (!mConsoleDict.TryGetValue(consoleName, out target)) return null;
			mConsoleDict.Remove(consoleName);
			mConsoleList.Remove(target);

			onRemoveConsole.Invoke(target);
			return target;
		}

		public ConsoleBase GetConsole(string consoleName)
		{
			if (!mInit) InitConsoles();

			ConsoleBase target;
			if (!mConsoleDict.TryGetValue(consoleName, out target)) return null;	
			
			return target;
		}

		public List<IConsoleItem> itemList
		{
			get
			{
				if (mItemList == null) mItemList = new List<IConsoleItem>();
				return mItemList;
			}
		}

		public void AddConsoleItem(IConsoleItem item, params string[] consoleNames)
		{
			if (!mInit) InitConsoles();

			// Pre-increment gives strictly increasing numbers starting at 1, which views use as
			// item keys and for ordering.
			item.sequence = ++mItemSequence;
			item.consoles.Clear();
			for (int i = 0; i < consoleNames.Length; ++i)
				item.consoles.Add(consoleNames[i]);
			// No names means broadcast: the item is tagged with every console registered at this
			// moment, so consoles added later do not pick it up.
			if (consoleNames.Length == 0)
			{
				for (int i = 0; i < mConsoleList.Count; i++)
				{
					ConsoleBase console = mConsoleList[i];
					if (console == null) continue;

					item.consoles.Add(console.consoleName);
				}
			}
			itemList.Add(item);

			// Trims from the front, oldest first: with maxItemCount 500, the 501st add removes
			// index 0 once, and listeners hear onRemoveItem before the item goes back to the pool.
			while (itemList.Count > maxItemCount)
			{
				var removeTarget = itemList[0];
				itemList.RemoveAt(0);

				onRemoveItem.Invoke(removeTarget);
				
				ObjectPoolManager.Return(removeTarget);
			}
			
			onAddItem.Invoke(item);
		}

		public void RemoveConsoleItem(IConsoleItem item)
		{
			if (!mInit) InitConsoles();

			// The item is cleared and pooled even when it was not in the list; onRemoveItem fires
			// only when it was.
			if (itemList.Remove(item))
			{
				onRemoveItem.Invoke(item);
			}
			item.Clear();
			ObjectPoolManager.Return(item);
		}

		public void ClearConsoleItemsInclusive(params string[] inclusiveConsoles)
		{
			if (inclusiveConsoles.Length == 0) return;

			for (int i = 0; i < itemList.Count; ++i)
			{
				IConsoleItem item = itemList[i];

				bool contains = false;
				for (int j = 0; j < inclusiveConsoles.Length; ++j)
				{
					if (item.consoles.Contains(inclusiveConsoles[j]))
					{
						contains = true;
						break;
					}
				}
				if (!contains) continue;

				// RemoveConsoleItem shifts later items left, so the index steps back to revisit
				// this slot.
				RemoveConsoleItem(item);
				--i;
			}
		}

		public void ClearConsoleItemsExclusive(params string[] exclusiveConsoles)
		{
			for (int i = 0; i < itemList.Count; ++i)
			{
				IConsoleItem item = itemList[i];

				// Removes items tagged with none of the names; with no names given, every item is
				// removed.
				bool contains = true;
				for (int j = 0; j < exclusiveConsoles.Length; ++j)
				{
					if (item.consoles.Contains(exclusiveConsoles[j]))
					{
						contains = false;
						break;
					}
				}
				if (!contains) continue;

				RemoveConsoleItem(item);
				--i;
			}
		}

		public void AddTestItem()
		{
			ConsoleManager.instance.AddConsoleItem(new ConsoleItemText("Test_" + Random.Range(100, 1000)));
		}
		public void ClearItems()
		{
			// Keeps only items tagged with the Log console.
			ClearConsoleItemsExclusive("Log");
		}
	}
}
