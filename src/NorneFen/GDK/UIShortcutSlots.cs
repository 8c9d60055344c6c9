/*
 * Grid view of a ShortcutSlots component: it sizes itself to rows * columns, forwards cell clicks
 * to the slots and refreshes visible cells whenever the slots raise onChangeSlots. A candidate
 * popup built from the slots' candidates lets the player pick a shortcut for one cell; picking
 * forces it into that slot index and hides the popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorneFen.UI;

namespace NorneFen.GDK
{
	[AddComponentMenu("NorneFen/NorneFen.GDK.UIShortcutSlots")]
	public class UIShortcutSlots : Grid.Grid
	{
		#region Attributes

		[SerializeField]
		private ShortcutSlots _shortcutSlots;
		public GameObject candidateContainer;
		public UIShortcutSlotsCandidate candidateTemplate;
		public EventDelegates1<UIShortcutSlotsItem> onClickItem = new EventDelegates1<UIShortcutSlotsItem>();

		protected List<UIShortcutSlotsCandidate> mCandidates = new List<UIShortcutSlotsCandidate>();

		#endregion

		#region Properties

		[DataObservable]
		public ShortcutSlots shortcutSlots
		{
			get { return _shortcutSlots; }
			set
			{
				// Unsubscribes from the old slots before subscribing to the new ones, so one
				// instance never holds two handlers from this view.
				if (_shortcutSlots == value)
					return;

				if (_shortcutSlots)
					_shortcutSlots.onChangeSlots.Remove(OnChangeShortcutSlots);
				
				_shortcutSlots = value;

				if (_shortcutSlots)
					_shortcutSlots.onChangeSlots.Add(OnChangeShortcutSlots);

				InitSlots();
			}
		}

		private bool mShowCandidate;

		public bool showCandidate { get { return mShowCandidate; } }

		#endregion

		#region MonoBehaviour

		protected override void Awake()
		{
			base.Awake();

			if (candidateContainer)
				candidateContainer.SetActive(false);

			if (candidateTemplate)
				candidateTemplate.gameObject.SetActive(false);

			// A serialized reference bypasses the setter, so Awake subscribes here.
			if (shortcutSlots)
				shortcutSlots.onChangeSlots.Add(OnChangeShortcutSlots);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Passing true keeps candidate objects from being destroyed again during teardown.
			Clear(true);

			if (shortcutSlots)
				shortcutSlots.onChangeSlots.Remove(OnChangeShortcutSlots);
		}

		#endregion

		#region Methods

		public virtual void InitSlots()
		{
			ClearList(false);

			if (!shortcutSlots)
				return;

			// One grid cell per slot; 2 rows by 10 columns gives 20.
			SetupSize(shortcutSlots.rows * shortcutSlots.columns);
			InitList();
		}

		public virtual void Clear(bool isDestroying)
		{
			HideCandidates(isDestroying);
		}
		
		public IShortcutItem GetShortcutItem(int index)
		{
			if (!shortcutSlots)
				return null;

			return shortcutSlots.GetItem(index);
		}

		public virtual void OnClickItem(UIShortcutSlotsItem item)
		{
			onClickItem.Invoke(item);
			shortcutSlots.OnClickSlot(item.index);
		}

		public void ToggleCandidates(UIShortcutSlotsItem item)
        {
            if (mShowCandidate)
                HideCandidates(false);
            else
                ShowCandidates(item);
        }

		public void ShowCandidates(UIShortcutSlotsItem item)
		{
			// Any earlier popup is removed first, so only one set of candidates exists at a time.
			HideCandidates(false);

			if (candidateContainer)
				candidateContainer.SetActive(true);

			for (var i = 0; i < shortcutSlots.candidates.Count; ++i)
			{
				var compInfo = shortcutSlots.candidates[i];
				var shortcutItem = shortcutSlots.GetShortcutCandidate(compInfo);
			    if (shortcutItem == null)
			        continue;

                var candidate = ManagerBase<ObjectCacheManager>.instance.InstantiateComponent<UIShortcutSlotsCandidate>(candidateTemplate, null, true);
                candidate.shortcutSlots = this;
                candidate.index = item.index;
                candidate.shortcutItem = shortcutItem;
				// Marks the candidate that matches the item already in this cell.
				candidate.isSelected = shortcutItem == item.shortcutItem;
				candidate.gameObject.SetActive(true);

				candidate.UpdateData();
				mCandidates.Add(candidate);
			}

			mShowCandidate = true;
		}

		public void HideCandidates(bool isDestroying)
		{
			for (var i = 0; i < mCandidates.Count; ++i)
			{
				var candidate = mCandidates[i];
				
				if (!isDestroying)
					UIManager.Destroy(candidate.gameObject);
			}
			
			mCandidates.Clear();
			
			if (candidateContainer)
				candidateContainer.SetActive(false);
			
			mShowCandidate = false;
		}
		
		public virtual void OnClickCandidate(UIShortcutSlotsCandidate candidate)
		{
			IShortcutItem old;
			// Forced, so an existing item is replaced; under noDuplication an item already in
			// another slot is refused and nothing changes.
			shortcutSlots.SetItem(candidate.shortcutItem, candidate.index, true, out old);
			HideCandidates(false);
		}

		public virtual void RefreshSlots()
		{
			for (int i = 0; i < mVisibleItems.Count; ++i)
			{
				var item = mVisibleItems[i] as UIShortcutSlotsItem;
				item.RefreshSlot();
			}
		}

		#endregion

		#region Event

		private void OnChangeShortcutSlots(ShortcutSlots slots)
		{
			// Ignores events from other ShortcutSlots instances.
			if (shortcutSlots != slots)
				return;

			RefreshSlots();
		}

		#endregion
	}
}
