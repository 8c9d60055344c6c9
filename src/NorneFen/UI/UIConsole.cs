/*
 * Displays, as UI rows cloned from a template, the console items whose tags match any console this
 * view has selected. Start selects the default console names and subscribes to the manager's add
 * and remove events, so rows appear and disappear as the item list changes; OnDestroy removes the
 * rows and unsubscribes. Changing the selection destroys every row and rebuilds from the manager's
 * full item list. Rows are keyed by item sequence, so the same item is never shown twice, and
 * Update snaps the scroll view to the bottom when it is close to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using NorneFen.GDK;

using UnityEngine;
using UnityEngine.UI;

namespace NorneFen.UI
{
	public class UIConsole : DataContainer
	{
		//--------------------------------------------------------------------------------
		// Members

		public UIConsoleItem										consoleItemTemplate;
		public ScrollRect											scrollRect;
		public EventDelegates1<UIConsole>							onChangeConsole = new EventDelegates1<UIConsole>();
		public List<string>											defaultConsoleNames = new List<string>();
		public float												scrollSnapThreshold = 100f;

		/// <summary>
		/// Depth of nested OnAddItem and RemoveItem calls; OnAddItem refuses work beyond five
		/// levels.
		/// </summary>
		private int													mProcessingCount;

		protected Dictionary<int/* sequence */, UIConsoleItem>		mConsoleItemDict = new Dictionary<int, UIConsoleItem>();
		protected List<UIConsoleItem>								mConsoleItemList = new List<UIConsoleItem>();
		private List<ConsoleBase>									mConsoles = new List<ConsoleBase>();

		/// <summary>
		/// Every live view, added in Awake and removed in OnDestroy.
		/// </summary>
		public static List<UIConsole>								instanceList = new List<UIConsole>();


		//--------------------------------------------------------------------------------
		// Properties

		public virtual bool isVisible
		{
			get { return gameObject.activeSelf; }
			set
			{
				if (this.isVisible == value) return;
				gameObject.SetActive(value);
			}
		}

		//--------------------------------------------------------------------------------
		// Methods

		protected virtual void Awake()
		{
			instanceList.Add(this);

			// The template itself stays hidden; only its clones are shown.
			consoleItemTemplate.gameObject.SetActive(false);
		}

		protected virtual void Start()
		{
			// Without a template no rows can be built, so the view neither selects consoles nor
			// subscribes.
			if (!consoleItemTemplate) return;

			for (int i = 0; i < defaultConsoleNames.Count; ++i)
				AddConsole(defaultConsoleNames[i]);

			if (ManagerBase<ConsoleManager>.instance)
			{
				ManagerBase<ConsoleManager>.instance.onAddItem.Add(OnAddItem);
				ManagerBase<ConsoleManager>.instance.onRemoveItem.Add(OnRemoveItem);
			}
		}

		protected virtual void OnDestroy()
		{
			mConsoles.Clear();
			// RemoveItem drops the row from mConsoleItemList, so taking index 0 until the list is
			// empty visits each row once.
			while (mConsoleItemList.Count > 0)
				RemoveItem(mConsoleItemList[0].consoleItem, false);

			instanceList.Remove(this);

			if (ManagerBase<ConsoleManager>.instance)
			{
				ManagerBase<ConsoleManager>.instance.onAddItem.Remove(OnAddItem);
				ManagerBase<ConsoleManager>.instance.onRemoveItem.Remove(OnRemoveItem);
			}
		}

		protected virtual void Update()
		{
			if (scrollRect && scrollRect.verticalNormalizedPosition > 0)
			{
				// This is the distance in pixels from the bottom, because
				// verticalNormalizedPosition is 0 at the bottom. With content 1000, viewport 400
				// and position 0.1, it is 60, under the default threshold of 100, so the view
				// snaps to 0.
				float deltaHeight = Mathf.Lerp(0, scrollRect.content.rect.height - scrollRect.viewport.rect.height,
					scrollRect.verticalNormalizedPosition);
				if (deltaHeight <= scrollSnapThreshold)
					scrollRect.verticalNormalizedPosition = 0;
			}
		}

		protected virtual void OnChangeConsole()
		{
			// Rows are destroyed through UIManager when the object cache is running, and directly
			// otherwise.
			if (ObjectCacheManager.instance)
			{
				for (int i = 0; i < mConsoleItemList.Count; ++i)
				{
					UIConsoleItem item = mConsoleItemList[i];
					UIManager.Destroy(item.gameObject);
				}
			}
			else
			{
				for (int i = 0; i < mConsoleItemList.Count; ++i)
				{
					UIConsoleItem item = mConsoleItemList[i];
					UnityEngine.Object.Destroy(item.gameObject);
				}
			}
			mConsoleItemList.Clear();
			mConsoleItemDict.Clear();

			// The rebuild replays every stored item through OnAddItem, which applies the new
			// console filter.
			var itemList = ConsoleManager.instance.itemList;
			for (int i = 0; i < itemList.Count; ++i)
			{
				IConsoleItem item = itemList[i];
				this.OnAddItem(item);
			}

			if (scrollRect) scrollRect.verticalNormalizedPosition = 0;

			onChangeConsole.Invoke(this);
		}

		private int CompareConsoleItem(UIConsoleItem i1, UIConsoleItem i2)
		{
			// Orders rows by ascending sequence, oldest first.
			return i1.consoleItem.sequence - i2.consoleItem.sequence;
		}

		private void OnAddItem(IConsoleItem item)
		{
			// Bounds re-entrant calls; every exit path below undoes the increment.
			if (mProcessingCount > 5) return;

			++mProcessingCount;

			if (!consoleItemTemplate || !ObjectCacheManager.instance)
			{
				--mProcessingCount;
				return;
			}

			// An item already shown under its sequence is not shown again.
			if (mConsoleItemDict.ContainsKey(item.sequence))
			{
				--mProcessingCount;
				return;
			}
			
			bool contains = false;
			for (int i = 0; i < mConsoles.Count; ++i)
			{
				if (item.consoles.Contains(mConsoles[i].consoleName))
				{
					contains = true;
					break;
				}
			}
			if (!contains)
			{
				--mProcessingCount;
				return;
			}

			// Clones are parented beside the template, so they land in the same layout.
			UIConsoleItem uiItem = ObjectCacheManager.instance.InstantiateComponent(consoleItemTemplate, consoleItemTemplate.transform.parent, true);
			uiItem.uiConsole = this;
			uiItem.gameObject.SetActive(true);
			uiItem.SetConsoleItem(item);

			mConsoleItemDict.Add(item.sequence, uiItem);
			mConsoleItemList.Add(uiItem);

			--mProcessingCount;
		}
		private IEnumerator ProcessScrollDown()
		{
			// Waits one frame, then scrolls to the bottom.
			yield return null;

			if (scrollRect) scrollRect.verticalNormalizedPosition = 0;
		}

		private void OnRemoveItem(IConsoleItem item)
		{
			RemoveItem(item);
		}

		//--------------------------------------------------------------------------------
		// Member functions

		public bool ContainsConsole(string consoleName)
		{
			var console = ConsoleManager.instance.GetConsole(consoleName);
			if (console == null)
			{
				LogMon.LogError("UIConsole.ContainsConsole() error : no console named (" + consoleName + ") !!!");
				return false;
			}
			// Matching is by console instance, so the name must first resolve in the manager.
			return mConsoles.Contains(console);
		}

		public void AddConsole(string consoleName)
		{
			ConsoleBase console = ConsoleManager.instance.GetConsole(consoleName);
			if (console == null)
			{
				LogMon.LogError("UIConsole.AddConsole() error : no console named (" + consoleName + ") !!!");
				return;
			}

			// A console that is already selected is ignored, which avoids a needless rebuild.
			if (!mConsoles.Contains(console))
			{
				mConsoles.Add(console);
				OnAddConsole(console);
				OnChangeConsole();
			}
		}
		protected virtual void OnAddConsole(ConsoleBase console) { }
		public void RemoveConsole(string consoleName)
		{
			if (!ConsoleManager.instance) return;

			ConsoleBase console = ConsoleManager.instance.GetConsole(consoleName);
			if (console == null)
			{
				LogMon.LogError("UIConsole.RemoveConsole() error : no console named (" + consoleName + ") !!!");
				return;
			}

			// Removing a console that was not selected causes no rebuild.
			if (!mConsoles.Remove(console)) return;
			OnRemoveConsole(console);
			OnChangeConsole();
		}
		protected virtual void OnRemoveConsole(ConsoleBase console) { }

		public void RemoveItem(IConsoleItem item, bool destroy = true)
		{
			++mProcessingCount;

			if (item == null)
			{
				--mProcessingCount;
				return;
			}

			UIConsoleItem uiItem;
			// Items with no row in this view are ignored, which covers removal events for items
			// the filter skipped.
			if (mConsoleItemDict.TryGetValue(item.sequence, out uiItem))
			{
				if (!mConsoleItemDict.Remove(item.sequence))
					LogMon.LogError("UIConsole.RemoveItem() error : Dictionary.Remove() failed !!!\n"
						+ item.text, uiItem);
				if (!mConsoleItemList.Remove(uiItem))
					LogMon.LogError("UIConsole.RemoveItem() exception : List.Remove() failed !!!\n"
						+ item.text, uiItem);
				if (uiItem)
					UIManager.Destroy(uiItem.gameObject);
			}

			--mProcessingCount;
		}

		public UIConsoleItem FindConsoleItem<T>(Predicate<T> predicate) where T : class, IConsoleItem
		{
			for (int i = 0; i < mConsoleItemList.Count; ++i)
			{
				// Skips rows already destroyed and items not of type T, and returns the first
				// match in display order, or null.
				if (!mConsoleItemList[i]) continue;

				var item = mConsoleItemList[i].consoleItem as T;
				if (item == null) continue;

				if (predicate(item))
					return mConsoleItemList[i];
			}
			return null;
		}

		//--------------------------------------------------------------------------------
		// Member functions

		[DataFunction]
		public virtual void ShowConsole()
		{
			isVisible = true;
		}
		[DataFunction]
		public virtual void HideConsole()
		{
			isVisible = false;
		}
		[DataFunction]
		public virtual void ToggleConsole()
		{
			isVisible = !isVisible;
		}
	}
}
