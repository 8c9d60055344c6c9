/*
 * Shows a reward dialog that spawns item, opponent-character and dropped-item widgets and reveals
 * them in a timed order. A static Play overload opens the dialog through DialogManager, copies the
 * given rewards into the referer lists, and sets the scene, layout and closing options. Start then
 * works out the page counts. Once itemParent is active, Update starts ProcessPlayItem, which
 * builds the widgets and plays the open animation. It then fades in the rewards, then the
 * opponents, then the drops, and closes after closeDelay. The paging buttons rebuild one list,
 * PlayFastForward shortens the sequence, and OnCloseDialog destroys every spawned widget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
	public class UIDlgRewardItem : DlgCommon
	{
		public Transform itemParent;
		public Tweener deathMark;
		public Transform killerParent;
		public Transform dropParent;
		/// <summary>
		/// Widgets per reward page; int.MaxValue turns paging off and shows the whole list on one
		/// page. dropsPerPage works the same way for drops.
		/// </summary>
		public int itemsPerPage = int.MaxValue;
		public int dropsPerPage = int.MaxValue;
		/// <summary>
		/// Seconds between fading in one widget and the next; fast-forward cuts these waits short
		/// or skips them.
		/// </summary>
		public float spawnDelay = 0.2f;
		/// <summary>
		/// Seconds ProcessPlayItem waits after the reveal before closing. A negative value, which
		/// Play sets when autoClose is false, keeps the dialog open.
		/// </summary>
		public float closeDelay = 3f;
		/// <summary>
		/// When true, widgets spawn transparent and are revealed one by one. When false, they stay
		/// as spawned and the whole reveal is skipped, including the update of the opponent flags.
		/// </summary>
		public bool tweenItems = true;
		/// <summary>
		/// Template names passed to UIManager when spawning item and character widgets. The referer
		/// lists that follow are filled by Play and are NonSerialized, so they start from their
		/// empty initializers.
		/// </summary>
		public string uiItemType;		public string uiCharacterType;		[NonSerialized]
		public List<ItemReferer> rewardItemList = new List<ItemReferer>();
		[NonSerialized]
		public List<ItemReferer> dropItemList = new List<ItemReferer>();
		[NonSerialized]
		public List<CharacterReferer> vsCharacterList = new List<CharacterReferer>();
		public Animator animator;
		public string animStateOpen;
		public string animStateClose;
		public float fastForwardSpeed = 10f;
		private bool mIsKillEvent;
		private bool mIsAutoPlayResult;
		private bool mFullScreen;
		/// <summary>
		/// Set once the rewards have been revealed; until then, the opponent flags below report no
		/// opponent.
		/// </summary>
		private bool mShowVsCharacter;
		private Scene mScene;
		/// <summary>
		/// Guards Update so that only one reveal coroutine is started while one is running.
		/// </summary>
		private bool mIsPlayingItem;
		private bool mFastForward;
		private List<CanvasGroup> mRewardCanvasGroup = new List<CanvasGroup>();
		private List<UIItem> mUiRewardItemList = new List<UIItem>();
		/// <summary>
		/// Page numbers are 1-based; the page counts start at 1 and are recomputed in Start.
		/// </summary>
		private int mRewardMaxPage = 1;
		private int mRewardPageNumber = 1;
		private List<CanvasGroup> mVsCharacterCanvasGroup = new List<CanvasGroup>();
		private List<UICharacter> mUiVsCharacterList = new List<UICharacter>();
		private List<CanvasGroup> mDropCanvasGroup = new List<CanvasGroup>();
		private List<UIItem> mUiDropItemList = new List<UIItem>();
		private int mDropMaxPage = 1;
		private int mDropPageNumber = 1;
		/// <summary>
		/// The most recently opened reward dialog; Awake closes any previous one before replacing
		/// it.
		/// </summary>
		public static UIDlgRewardItem instance
		{
			get;
			private set;
		}

		[DataObservable]
		public bool isKillEvent
		{
			get
			{
				return mIsKillEvent;
			}
			set
			{
				this.CheckUpdateData("isKillEvent", ref mIsKillEvent, value);
			}
		}

		[DataObservable]
		public bool isAutoPlayResult
		{
			get
			{
				return mIsAutoPlayResult;
			}
			set
			{
				this.CheckUpdateData("isAutoPlayResult", ref mIsAutoPlayResult, value);
			}
		}

		[DataObservable]
		public bool fullScreen
		{
			get
			{
				return mFullScreen;
			}
			set
			{
				this.CheckUpdateData("fullScreen", ref mFullScreen, value);
			}
		}

		/// <summary>
		/// Derived from scene, so the scene setter pushes this binding as well.
		/// </summary>
		[DataObservable]
		public bool hasScene
		{
			get
			{
				return scene;
			}
		}

		/// <summary>
		/// Outside a kill event, this checks only the first opponent: true when it resolves to a
		/// Character that is the player. isKilledByMonster applies the same rule for monsters.
		/// </summary>
		[DataObservable]
		public bool isKilledByPlayer
		{
			get
			{
				if (!mShowVsCharacter || isKillEvent || vsCharacterList.Count == 0)
				{
					return false;
				}
				Character character = vsCharacterList[0].character as Character;
				if (!character)
				{
					return false;
				}
				return character.isPlayer;
			}
		}

		/// <summary>
		/// In a kill event, true when any opponent resolves to a player Character.
		/// </summary>
		[DataObservable]
		public bool killedPlayer
		{
			get
			{
				if (!mShowVsCharacter || !isKillEvent || vsCharacterList.Count == 0)
				{
					return false;
				}
				for (int i = 0; i < vsCharacterList.Count; i++)
				{
					Character character = vsCharacterList[i].character as Character;
					if (character && character.isPlayer)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// True until the opponents are revealed; after that, true only when the opponent list is
		/// empty.
		/// </summary>
		[DataObservable]
		public bool noVsCharacter
		{
			get
			{
				if (mShowVsCharacter)
				{
					return vsCharacterList.Count == 0;
				}
				return true;
			}
		}

		[DataObservable]
		public bool isKilledByMonster
		{
			get
			{
				if (!mShowVsCharacter || isKillEvent || vsCharacterList.Count == 0)
				{
					return false;
				}
				Character character = vsCharacterList[0].character as Character;
				if (!character)
				{
					return false;
				}
				return character.isMonster;
			}
		}

		[DataObservable]
		public Scene scene
		{
			get
			{
				return mScene;
			}
			set
			{
				if (this.CheckUpdateData("scene", ref mScene, value))
				{
					this.UpdateData("hasScene", hasScene);
				}
			}
		}



		/// <summary>
		/// Wraps a single item in a pooled ItemRefererList whose cleanup clears it. The main
		/// overload copies its entries into new ItemReferer objects inside the using block, so the
		/// dialog keeps no reference to the pooled list.
		/// </summary>
		public static UIDlgRewardItem Play(Item item, int itemCount, string dialogName = "RewardItem", Scene scene = null, bool autoClose = true)
		{
			using (ObjectPoolRegion<ItemRefererList> objectPoolRegion = new ObjectPoolRegion<ItemRefererList>((ItemRefererList x) => {
				x.Clear();
			}))
			{
			    ItemRefererList list = objectPoolRegion.instance;
				list.Clear();
				list.AddItem(item.templateId, itemCount);
				return Play(list, dialogName, scene, null, null, autoClose);
            }
		}

		/// <summary>
		/// Builds referers from live Item and Character objects and leaves out drops flagged
		/// isPkBonusItem. fullScreen is true whenever a drop list is passed, even an empty one.
		/// Without autoClose, the close button is shown and closeDelay becomes -1, so
		/// ProcessPlayItem never closes the dialog itself.
		/// </summary>
		public static UIDlgRewardItem Play(List<Item> rewardList, string dialogName = "RewardItem", Scene scene = null, List<Item> dropList = null, List<Character> vsCharacterList = null, bool autoClose = true)
		{
			UIDlgRewardItem uIDlgRewardItem = DialogManager.instance.OpenDialog<UIDlgRewardItem>(dialogName, null);
			uIDlgRewardItem.scene = scene;
			for (int i = 0; i < rewardList.Count; i++)
			{
				uIDlgRewardItem.rewardItemList.Add(new ItemReferer(rewardList[i].templateId, rewardList[i].itemCount));
			}
			for (int j = 0; dropList != null && j < dropList.Count; j++)
			{
				if (!dropList[j].isPkBonusItem)
				{
					uIDlgRewardItem.dropItemList.Add(new ItemReferer(dropList[j].templateId, dropList[j].itemCount));
				}
			}
			for (int k = 0; vsCharacterList != null && k < vsCharacterList.Count; k++)
			{
				uIDlgRewardItem.vsCharacterList.Add(new CharacterReferer(vsCharacterList[k].templateId, vsCharacterList[k].displayName));
			}
			uIDlgRewardItem.fullScreen = dropList != null;
			if (uIDlgRewardItem.objectClose)
			{
				uIDlgRewardItem.objectClose.SetActive(!autoClose);
			}
			if (!autoClose)
			{
				uIDlgRewardItem.closeDelay = -1f;
			}
			return uIDlgRewardItem;
		}

		/// <summary>
		/// Same setup as the Item overload, but built from referer lists by template guid, with no
		/// bonus-item filter; it also sets isAutoPlayResult.
		/// </summary>
		public static UIDlgRewardItem Play(ItemRefererList rewardList, string dialogName = "RewardItem", Scene scene = null, ItemRefererList dropList = null, List<CharacterReferer> vsCharacterList = null, bool autoClose = true, bool isAutoPlayResult = false)
		{
			UIDlgRewardItem uIDlgRewardItem = DialogManager.instance.OpenDialog<UIDlgRewardItem>(dialogName, null);
			uIDlgRewardItem.scene = scene;
			uIDlgRewardItem.isAutoPlayResult = isAutoPlayResult;
			for (int i = 0; i < rewardList.itemList.Count; i++)
			{
				uIDlgRewardItem.rewardItemList.Add(new ItemReferer(rewardList.itemList[i].templateGuid, rewardList.itemList[i].itemCount));
			}
			for (int j = 0; dropList != null && j < dropList.itemList.Count; j++)
			{
				uIDlgRewardItem.dropItemList.Add(new ItemReferer(dropList.itemList[j].templateGuid, dropList.itemList[j].itemCount));
			}
			for (int k = 0; vsCharacterList != null && k < vsCharacterList.Count; k++)
			{
				uIDlgRewardItem.vsCharacterList.Add(new CharacterReferer(vsCharacterList[k].templateGuid, vsCharacterList[k].displayName));
			}
			uIDlgRewardItem.fullScreen = dropList != null;
			if (uIDlgRewardItem.objectClose)
			{
				uIDlgRewardItem.objectClose.SetActive(!autoClose);
			}
			if (!autoClose)
			{
				uIDlgRewardItem.closeDelay = -1f;
			}
			return uIDlgRewardItem;
		}

		protected override void Awake()
		{
			base.Awake();
            // Only one reward dialog stays open: a new one closes the previous instance before
            // registering itself.
            if (instance)
            {
                instance.CloseDialog();    
            }
			instance = this;
			// The death mark stays hidden until ProcessPlayItem reaches the opponents or drops.
			if ((bool)deathMark)
			{
				deathMark.gameObject.SetActive(false);
			}
		}

		protected override void Start()
		{
			base.Start();
			// Unity runs Start after Awake and before the first Update, so lists filled by Play
			// right after OpenDialog are counted here. Example: 10 rewards at 4 per page gives
			// ceil(2.5) = 3 pages; an empty list still gives 1.
			mRewardMaxPage = Mathf.Max(1, Mathf.CeilToInt(rewardItemList.Count / (float)itemsPerPage));
			mDropMaxPage = Mathf.Max(1, Mathf.CeilToInt(dropItemList.Count / (float)dropsPerPage));
		}

		protected virtual void Update()
		{
			// StartCoroutine runs ProcessPlayItem up to its first yield at once, so mIsPlayingItem
			// is already set before the next frame checks it.
			if (!mIsPlayingItem && itemParent.gameObject.activeSelf)
			{
				StartCoroutine(ProcessPlayItem());
			}
		}

		protected override void OnCloseDialog()
		{
			// Clears the static only if it still points here, so closing an older dialog does not
			// unregister a newer one.
			if (instance == this)
			{
				instance = null;
			}
			base.OnCloseDialog();
			for (int i = 0; i < mUiRewardItemList.Count; i++)
			{
				UIManager.Destroy(mUiRewardItemList[i].gameObject);
			}
			mUiRewardItemList.Clear();
			for (int j = 0; j < mUiVsCharacterList.Count; j++)
			{
				UIManager.Destroy(mUiVsCharacterList[j].gameObject);
			}
			mUiVsCharacterList.Clear();
			for (int k = 0; k < mUiDropItemList.Count; k++)
			{
				UIManager.Destroy(mUiDropItemList[k].gameObject);
			}
			mUiDropItemList.Clear();
		}

		public void PlayFastForward()
		{
			// Speeds up the tweeners that have already been spawned. The flag also makes
			// ProcessPlayItem skip or cut short its remaining spawn waits, but not the final
			// closeDelay wait.
			mFastForward = true;
			for (int i = 0; i < mUiRewardItemList.Count; i++)
			{
				mUiRewardItemList[i].tweener.playbackSpeed = fastForwardSpeed;
			}
			for (int j = 0; j < mUiVsCharacterList.Count; j++)
			{
				mUiVsCharacterList[j].tweener.playbackSpeed = fastForwardSpeed;
			}
			for (int k = 0; k < mUiDropItemList.Count; k++)
			{
				mUiDropItemList[k].tweener.playbackSpeed = fastForwardSpeed;
			}
		}

		/// <summary>
		/// Counts frame time up to delay and returns early on the first frame that fast-forward is
		/// on. Example: a delay of 0.2 at 60 fps takes about 12 frames.
		/// </summary>
		private IEnumerator ProcessWait(float delay)
		{
			float elapsed = 0f;
			while (elapsed < delay)
			{
				if (mFastForward)
				{
					break;
				}
				yield return null;
				elapsed += Time.deltaTime;
			}
		}

		public IEnumerator ProcessPlayItem()
		{
			mIsPlayingItem = true;
			RefreshRewardItems();
			RefreshVsCharacters();
			RefreshDropItems();
			if ((bool)animator && !string.IsNullOrEmpty(animStateOpen))
			{
				animator.Play(animStateOpen);
				// Waits until the current state on layer 0 has played through once.
				while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
				{
					yield return null;
				}
			}
			if (tweenItems)
			{
				for (int i = 0; i < mUiRewardItemList.Count; i++)
				{
					if ((bool)mRewardCanvasGroup[i])
					{
						mRewardCanvasGroup[i].alpha = 1f;
					}
					mUiRewardItemList[i].tweener.Play();
					if (!mFastForward)
					{
						yield return ProcessWait(spawnDelay);
					}
				}
				// The death mark appears only when there are opponents or drops, followed by a
				// one-second pause.
				if ((bool)deathMark && (mUiVsCharacterList.Count > 0 || mUiDropItemList.Count > 0))
				{
					deathMark.gameObject.SetActive(true);
					if (!mFastForward)
					{
						yield return ProcessWait(1f);
					}
				}
				// From here on, the opponent flags report real values, so all of their bindings
				// are pushed together before the opponents appear.
				mShowVsCharacter = true;
				this.UpdateData("isKillEvent", isKillEvent);
				this.UpdateData("noVsCharacter", noVsCharacter);
				this.UpdateData("killedPlayer", killedPlayer);
				this.UpdateData("isKilledByPlayer", isKilledByPlayer);
				this.UpdateData("isKilledByMonster", isKilledByMonster);
				for (int i = 0; i < mUiVsCharacterList.Count; i++)
				{
					if ((bool)mVsCharacterCanvasGroup[i])
					{
						mVsCharacterCanvasGroup[i].alpha = 1f;
					}
					mUiVsCharacterList[i].tweener.Play();
					if (!mFastForward)
					{
						yield return ProcessWait(spawnDelay);
					}
				}
				for (int i = 0; i < mUiDropItemList.Count; i++)
				{
					if ((bool)mDropCanvasGroup[i])
					{
						mDropCanvasGroup[i].alpha = 1f;
					}
					mUiDropItemList[i].tweener.Play();
					if (!mFastForward)
					{
						yield return ProcessWait(spawnDelay);
					}
				}
			}
			// A closeDelay below zero leaves the dialog open until it is closed some other way.
			if (closeDelay >= 0f)
			{
				yield return new WaitForSeconds(closeDelay);
				if ((bool)animator && !string.IsNullOrEmpty(animStateClose))
				{
					// itemParent is hidden and the animator is reset to its default bindings
					// before the close state plays from the start.
					if ((bool)itemParent)
					{
						itemParent.gameObject.SetActive(false);
					}
					animator.Rebind();
					animator.Play(animStateClose);
					while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
					{
						yield return null;
					}
				}
				CloseDialog();
			}
		}

		private void RefreshRewardItems()
		{
			RefreshItems(rewardItemList, mUiRewardItemList, mRewardCanvasGroup, itemParent, itemsPerPage, mRewardPageNumber);
		}

		private void RefreshDropItems()
		{
			RefreshItems(dropItemList, mUiDropItemList, mDropCanvasGroup, dropParent, dropsPerPage, mDropPageNumber);
		}

		/// <summary>
		/// Rebuilds every opponent widget under killerParent, with no paging. Each canvas-group
		/// entry, null when the template has none, stays index-aligned with its widget.
		/// </summary>
		private void RefreshVsCharacters()
		{
			for (int i = 0; i < mUiVsCharacterList.Count; i++)
			{
				UIManager.Destroy(mUiVsCharacterList[i].gameObject);
			}
			mUiVsCharacterList.Clear();
			mVsCharacterCanvasGroup.Clear();
			for (int j = 0; j < vsCharacterList.Count; j++)
			{
				UICharacter uICharacter = UIManager.instance.InstantiateUiTemplate<UICharacter>(uiCharacterType, killerParent);
				CanvasGroup component = uICharacter.GetComponent<CanvasGroup>();
				uICharacter.gameObject.SetActive(true);
				uICharacter.character = (vsCharacterList[j].character as Character);
				uICharacter.displayName = vsCharacterList[j].displayName;
				if (tweenItems && (bool)component)
				{
					component.alpha = 0f;
				}
				mVsCharacterCanvasGroup.Add(component);
				mUiVsCharacterList.Add(uICharacter);
			}
		}

		/// <summary>
		/// Destroys the current widgets and spawns one for each entry on the requested page.
		/// Entries with a count of zero or less are skipped, so a page can hold fewer widgets than
		/// itemsPerPage. Canvas groups are added in step with the widgets, possibly as null, so
		/// index i refers to the same widget in both lists.
		/// </summary>
		private void RefreshItems(List<ItemReferer> itemList, List<UIItem> uiItemList, List<CanvasGroup> canvasGroup, Transform itemParent, int itemsPerPage, int pageNumber)
		{
			// Example: with 10 entries, 4 per page and page 2, the start is 4 and the end is
			// min(10, 8) = 8, so indices 4 to 7 are shown. int.MaxValue gives a start of 0 and an
			// end at Count.
			int num = ((itemsPerPage == int.MaxValue) ? 0 : ((pageNumber - 1) * itemsPerPage));
			int num2 = Mathf.Min(itemList.Count, (itemsPerPage == int.MaxValue) ? itemList.Count : (num + itemsPerPage));
			for (int i = 0; i < uiItemList.Count; i++)
			{
				UIManager.Destroy(uiItemList[i].gameObject);
			}
			uiItemList.Clear();
			canvasGroup.Clear();
			for (int j = num; j < itemList.Count; j++)
			{
				if (j >= num2)
				{
					break;
				}
				if (itemList[j].itemCount > 0)
				{
					UIItem uIItem = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, itemParent);
					CanvasGroup component = uIItem.GetComponent<CanvasGroup>();
					uIItem.gameObject.SetActive(true);
					uIItem.item = (itemList[j].item as Item);
					uIItem.itemCount = itemList[j].itemCount;
					if (tweenItems && (bool)component)
					{
						component.alpha = 0f;
					}
					canvasGroup.Add(component);
					uiItemList.Add(uIItem);
				}
			}
		}

		/// <summary>
		/// Clamps the page to the range 1 to max, rebuilds that list, and then shows the new
		/// widgets at once. Rebuilt widgets start transparent when tweening.
		/// </summary>
		public void OnClickNext()
		{
			mRewardPageNumber = Mathf.Min(mRewardMaxPage, mRewardPageNumber + 1);
			RefreshRewardItems();
			ShowPageItems(mUiRewardItemList, mRewardCanvasGroup);
		}

		public void OnClickPrev()
		{
			mRewardPageNumber = Mathf.Max(1, mRewardPageNumber - 1);
			RefreshRewardItems();
			ShowPageItems(mUiRewardItemList, mRewardCanvasGroup);
		}

		public void OnClickNextDrop()
		{
			mDropPageNumber = Mathf.Min(mDropMaxPage, mDropPageNumber + 1);
			RefreshDropItems();
			ShowPageItems(mUiDropItemList, mDropCanvasGroup);
		}

		public void OnClickPrevDrop()
		{
			mDropPageNumber = Mathf.Max(1, mDropPageNumber - 1);
			RefreshDropItems();
			ShowPageItems(mUiDropItemList, mDropCanvasGroup);
		}

		/// <summary>
		/// Reveals the rebuilt widgets together, without spawn delays; with tweenItems off, they
		/// were never hidden.
		/// </summary>
		private void ShowPageItems(List<UIItem> uiItemList, List<CanvasGroup> canvasGroup)
		{
			if (!tweenItems)
			{
				return;
			}
			for (int i = 0; i < uiItemList.Count; i++)
			{
				if ((bool)canvasGroup[i])
				{
					canvasGroup[i].alpha = 1f;
				}
				uiItemList[i].tweener.Play();
			}
		}
	}
}
