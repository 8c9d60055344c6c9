/*
 * Runs the pet dialog, where the player picks a pet from an inventory list filtered by tab and
 * then feeds it, evolves it with a scroll, incubates, extracts, sells, equips or unequips it.
 * Clicks in the list either select the pet or place items into three slot widgets. RefreshSlots
 * copies the slot contents into the observable fields that the canFeed, canEvolve and canIncubate
 * flags read, and UpdateData pushes these properties to bound views. Awake creates the slots and
 * subscribes to events, Start binds them to the selfCharacter inventory, and OnCloseDialog removes
 * the handlers it finds and destroys the slots. Evolution runs as a coroutine guarded by
 * isEvolving, waiting on effects while updates tagged "PetEvolution" are paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using FX = NorneFen.FX;

namespace TORRILIO
{
	public class UIDlgMagicDoll : DlgItemBag
	{
		/// <summary>
		/// Selects the inventory tab, and IsInList switches on this value to decide which items the
		/// list admits.
		/// </summary>
		public enum ItemBagType
		{
			Pet,
			Food,
			Evolution,
			Ingredient,
		}

		/// <summary>
		/// petMessage falls back to these hunger keys when no temporary message is set, using the
		/// DoubleExp variant when the pet's hunger type is DoubleExp.
		/// </summary>
		[Localization]
		public string messageHungry = "Dialog/MagicDoll/Message/Hungry";
		[Localization]
		public string messageHungryDoubleExp = "Dialog/MagicDoll/Message/Hungry(DoubleExp)";
		[Localization]
		public string messageGainedExp = "Dialog/MagicDoll/Message/GainedExp";
		[Localization]
		public string messageGainedDoubleExp = "Dialog/MagicDoll/Message/GainedDoubleExp";
		/// <summary>
		/// Seconds that ProcessPetMessage keeps the gain message after Feed, for both the normal
		/// and the double-exp message.
		/// </summary>
		public float durationGainedDoubleExp = 5.0f;
		[Localization]
		public string messageConfirmExtract = "Dialog/MagicDoll/Message/ConfirmExtract";
		public float evolveButtonDisableTime = 0.5f;
		/// <summary>
		/// ProcessEvolve and ProcessEvolutionResult wait these seconds. The evolve and success
		/// waits happen only when the effect clone was created, while the failure wait always runs.
		/// </summary>
		public float fxEvolveTime = 1.0f;
		public float fxResultSuccessTime = 1.4f;
		public float fxResultFailureTime = 0.4f;
		/// <summary>
		/// Template name passed to InstantiateUiTemplate for the food, incubator and evolution slot
		/// widgets in Awake.
		/// </summary>
		public string uiItemType = "Item.Common";
		/// <summary>
		/// Detail panel for the selected pet. RefreshPet sets its target, and it is refreshed again
		/// after feeding, levelling and evolving.
		/// </summary>
		[DataObservable]
		public ItemInfo itemInfo = new ItemInfo();
		private ItemPet mPetItem;

		[DataObservable]
		public ItemPet petItem
		{
			get
			{
				return this.mPetItem;
			}

			set
			{
				// RefreshPet, with its default 3D rebuild, runs only when CheckUpdateData returns
				// true.
				if (this.CheckUpdateData("petItem", ref this.mPetItem, value))
					RefreshPet();
			}
		}

		[DataObservable]
		public Pet pet { get { return petItem ? petItem.petInstance : null; } }

		private ItemBagType mItemBagType = ItemBagType.Pet;

		[DataObservable]
		public ItemBagType itemBagType
		{
			get
			{
				return this.mItemBagType;
			}

			set
			{
				// Setting the same tab does nothing. A change refreshes without rebuilding the 3D
				// preview, because only the list selection depends on the tab.
				if (mItemBagType == value)
					return;

				mItemBagType = value;
				this.UpdateData("itemBagType", itemBagType);
				RefreshPet(false);
			}
		}

		/// <summary>
		/// Temporary message set by ProcessPetMessage. While it is non-empty, it overrides the
		/// hunger prompt.
		/// </summary>
		private string mPetMessage;

		[DataObservable]
		public string petMessage
		{
			get
			{
				// Priority runs as follows: no pet gives empty, then the temporary message, then a
				// hunger prompt only if the pet can be fed. For example, after Feed the gain
				// message shows for durationGainedDoubleExp seconds, and once it is cleared the
				// getter falls back to the hunger key.
				if (pet == null)
					return string.Empty;

				if (string.IsNullOrEmpty(mPetMessage) == false)
					return mPetMessage;

				if (pet.canFeed == false)
					return string.Empty;

				return pet.petHungerType == Pet.PetHungerType.DoubleExp ? messageHungryDoubleExp : messageHungry;
			}

			set
			{
				mPetMessage = value;
			}
		}

		[DataObservable]
		public bool canFeed
		{
			get
			{
				// Requires a food item in the slot copy that RefreshSlots keeps, not only a hungry
				// pet.
				return pet != null && pet.canFeed && foodItem != null;
			}
		}

		[DataObservable]
		public bool canEvolve
		{
			get
			{
				return pet != null && pet.canEvolve && evolutionItem != null;
			}
		}

		[DataObservable]
		public bool canIncubate
		{
			get
			{
				return pet != null && pet.canIncubate && incubatorItem != null;
			}
		}

		[DataObservable]
		public bool evolutionFixed
		{
			get
			{
				return pet != null && pet.generationFixed;
			}
		}

		[DataObservable]
		public bool notEnoughEvolutionLevel
		{
			get
			{
				// True while petLevel is below GetPetMaxLevel(0), and false when no pet is
				// selected.
				return pet != null && pet.petLevel < pet.GetPetMaxLevel(0);
			}
		}

		[DataObservable]
		public bool showDescription
		{
			get
			{
				// Recomputed on every read, so code that changes the slots pushes it along with
				// canFeed and canEvolve.
				return canFeed == false && canEvolve == false;
			}
		}

		[DataObservable]
		public bool isEvolving
		{
			get
			{
				return this.mIsEvolving;
			}

			set
			{
				// Keeps ProcessEvolve from running twice at once.
				this.CheckUpdateData("isEvolving", ref this.mIsEvolving, value);
			}
		}

		public bool showButton
		{
			get
			{
				// Actions are offered only for a pet whose owner is selfCharacter.
				return petItem != null && petItem.owner == D.selfCharacter;
			}
		}

		[DataObservable]
		public bool showButtonSell
		{
			get
			{
				return showButton;
			}
		}

		[DataObservable]
		public bool showButtonEquip
		{
			get
			{
				// Equip and Unequip exclude each other through isEquipped, and both require
				// showButton.
				return showButton && petItem != null && petItem.isEquipped == false;
			}
		}

		[DataObservable]
		public bool showButtonUnequip
		{
			get
			{
				return showButton && petItem != null && petItem.isEquipped;
			}
		}

		/// <summary>
		/// These are created in Awake and destroyed in OnCloseDialog. RefreshSlots reads them
		/// without null checks, so it expects them to exist.
		/// </summary>
		[System.NonSerialized]
		public UIItem uiFoodSlot;
		[System.NonSerialized]
		public UIItem uiIncubatorSlot;
		[System.NonSerialized]
		public UIItem uiEvolutionSlot;
		/// <summary>
		/// Copies of the slot contents made by RefreshSlots. The can* flags read these fields
		/// rather than the slots.
		/// </summary>
		[System.NonSerialized]
		[DataObservable]
		public ItemPetFood foodItem;
		[System.NonSerialized]
		[DataObservable]
		public int foodItemCount;
		[System.NonSerialized]
		[DataObservable]
		public ItemIncubator incubatorItem;
		[System.NonSerialized]
		[DataObservable]
		public Item evolutionItem;
		[System.NonSerialized]
		[DataObservable]
		public int evolutionItemCount;
		/// <summary>
		/// Experience gained by the last Feed, calculated as petExp after minus petExp before.
		/// </summary>
		[DataObservable]
		public int deltaExp;

		[NorneFen.Localization]
		public string notEnoughCurrencyMessage;
		public Tweener tweenerExp;
		public Animation animLevelUp;
		public Animation animEvolveSuccess;
		public Animation animEvolveFailure;
		public FX.FXSet fxEvolvePet;
		public FX.FXSet fxResultSuccess;

		[FX.SoundType] public string eventSoundType;
		public AudioClip aoundFeed;
		public AudioClip audioLevelUp;
		public AudioClip audioEvolve;
		public Transform foodSlotParent;
		public Transform incubatorSlotParent;
		public Transform evolutionSlotParent;
		public Transform resultParent;
		public UI3DRenderer ui3DRenderer;
		public Transform petParent;

		/// <summary>
		/// 3D preview actor built by Refresh3D. OnEndOpenAnimation sizes the renderer from it, and
		/// a successful evolution replays its level effect.
		/// </summary>
		private ActorRes mActorRes;
		private bool mIsEvolving;

		public NorneFen.GDK.UIEquipSlot petEquipSlot;
		public UIIncubatorSlots incubatorSlots;

		private List<Item> mTempIngredients = new List<Item>();

		/// <summary>
		/// Set in Awake and cleared in OnCloseDialog only if it still refers to this dialog, so
		/// another instance's registration survives this one closing.
		/// </summary>
		public static UIDlgMagicDoll instance { get; private set; }

		public UIItemBag uiItemBag
		{
			get
			{
				// Base bag cast to this namespace's UIItemBag, giving null if the base bag is
				// another type.
				return base.uiItemBag as UIItemBag;
			}
		}

		#region Editor Buttons
		[EditorButton("ClearExp")]
		public bool clearExp;
		public void ClearExp()
		{
			pet.petExp = 0;
		}

		public float testTime;
		[EditorButton("TestUpdateHunger")]
		public bool testUpdateHunger;
		public void TestUpdateHunger()
		{
			// Feeds each returned time back into UpdateHunger and stops once it reaches zero or
			// below, logging every step.
			float time = testTime;

			while (time > 0)
			{
				var nextTime = pet.UpdateHunger(time, true);
				LogMon.Log("Pet.TestUpdateHunger() : Pet (" + pet.debugInfo + "), time (" + time + " -> " + nextTime + ")");
				time = nextTime;
			}
		}

		[EditorButton("MakeHunger")]
		public bool makeHunger;
		public void MakeHunger()
		{
			if (pet)
				pet.petHunger = pet.gettingHunger ? 0.11f : 0.1f;
		}

		[EditorButton("MakeFull")]
		public bool makeFull;
		public void MakeFull()
		{
			if (pet)
				pet.petHunger = 1f;
		}

		[EditorButton("TestFeed")]
		public bool testFeed;
		public void TestFeed()
		{
			// Null food with isTest true makes Feed skip its food and CanFeed checks.
			Feed(null, true);
		}

		[EditorButton("TestEvolve")]
		public bool testEvolve;
		public void TestEvolve()
		{
			// A null item takes the random branch of ProcessEvolve, which still requires canEvolve
			// and so still needs a scroll in the evolution slot.
			StartCoroutine(ProcessEvolve(null, true));
		}

		[EditorButton("TestAddLevel")]
		public bool testAddLevel;
		public void TestAddLevel()
		{
			if (pet)
				pet.LevelUp();

			// OnLevelUp replays the level-up animation and refreshes the info panel, whether or
			// not a pet exists.
			OnLevelUp();
		}

		[EditorButton("TestSubLevel")]
		public bool testSubLevel;
		public void TestSubLevel()
		{
			if (pet)
				pet.LevelDown();

			OnLevelUp();
		}

		[EditorButton("TestGenerationUp")]
		public bool testGenerationUp;
		[EditorButton("TestGenerationDown")]
		public bool testGenerationDown;
		[EditorButton("TestResult")]
		public bool testResult;
		public void TestResult()
		{
		}

		public void TestGenerationUp()
		{
			if (pet)
				pet.GenerationUp();

			// Plays the success sequence directly, without ProcessEvolve's isEvolving guard or
			// update pause.
			StartCoroutine(ProcessEvolutionResult(true));
		}

		public void TestGenerationDown()
		{
			if (pet)
				pet.GenerationDown();
		}
		#endregion

		#region Unity & Dialog Events
		protected override void Awake()
		{
			instance = this;

			base.Awake();

			// Static event shared by all pets. OnChangeHungry filters for the displayed pet, and
			// OnCloseDialog removes the handler.
			Pet.onChangeHungry.Add(OnChangeHungry);

			if (uiItemBag)
			{
				// IsInList becomes the bag's filter, and onBuildList lets OnBuildItemList insert
				// equipped items ahead of the others.
				uiItemBag.isInList = IsInList;
				uiItemBag.onClickItem.Add(OnClickInventory);
				uiItemBag.onBuildList.Add(OnBuildItemList);
			}

			// All three slots come from the same template, each placed under its own parent
			// transform.
			uiFoodSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, foodSlotParent);
			uiIncubatorSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, incubatorSlotParent);
			uiEvolutionSlot = UIManager.instance.InstantiateUiTemplate<UIItem>(uiItemType, evolutionSlotParent);

			if (uiFoodSlot)
				uiFoodSlot.onClickTemplate.Add(OnClickSlot);

			if (uiIncubatorSlot)
				uiIncubatorSlot.onClickTemplate.Add(OnClickSlot);

			if (uiEvolutionSlot)
				uiEvolutionSlot.onClickTemplate.Add(OnClickSlot);
		}

		protected override void OnCloseDialog()
		{
			if (instance == this)
				instance = null;

			Pet.onChangeHungry.Remove(OnChangeHungry);

			// The equipment handler is added in Start only when selfCharacter exists, so removal
			// is guarded the same way.
			if (D.selfCharacter)
				D.selfCharacter.itemEquipments.onChangeEquipments.Remove(OnChangeEquipments);

			if (uiItemBag)
			{
				uiItemBag.onClickItem.Remove(OnClickInventory);
				uiItemBag.onBuildList.Remove(OnBuildItemList);
			}

			if (uiFoodSlot)
			{
				uiFoodSlot.onClickTemplate.Remove(OnClickSlot);
				UIManager.Destroy(uiFoodSlot.gameObject);
				uiFoodSlot = null;
			}

			if (uiIncubatorSlot)
			{
				uiIncubatorSlot.onClickTemplate.Remove(OnClickSlot);
				UIManager.Destroy(uiIncubatorSlot.gameObject);
				uiIncubatorSlot = null;
			}

			if (uiEvolutionSlot)
			{
				uiEvolutionSlot.onClickTemplate.Remove(OnClickSlot);
				UIManager.Destroy(uiEvolutionSlot.gameObject);
				uiEvolutionSlot = null;
			}

			// Tells the incubator slots whether the dialog is being destroyed.
			if (incubatorSlots)
				incubatorSlots.ClearSlots(isDestroying);

			if (mActorRes)
			{
				ObjectCacheManager.Destroy(mActorRes.gameObject);
				mActorRes = null;
			}

			if (petEquipSlot)
				petEquipSlot.onClickSlot.Remove(OnClickEquipSlot);

			base.OnCloseDialog();
		}

		protected override void Start()
		{
			base.Start();

			// Without selfCharacter, the slots, equip slot and bag stay unbound, and no equipment
			// handler is added.
			if (D.selfCharacter == null)
				return;

			if (uiFoodSlot)
				uiFoodSlot.itemBag = D.selfCharacter.itemInventory;

			if (uiIncubatorSlot)
				uiIncubatorSlot.itemBag = D.selfCharacter.itemInventory;

			if (uiEvolutionSlot)
				uiEvolutionSlot.itemBag = D.selfCharacter.itemInventory;

			if (petEquipSlot)
			{
				petEquipSlot.itemEquipments = D.selfCharacter.itemEquipments;
				petEquipSlot.onClickSlot.Add(OnClickEquipSlot);
			}

			if (incubatorSlots)
				incubatorSlots.RefreshSlots();

			D.selfCharacter.itemEquipments.onChangeEquipments.Add(OnChangeEquipments);

			// The list is rebuilt before RefreshPet so that its selection marking applies to the
			// current entries.
			RefreshItemBag();
			RefreshPet(false);
		}

		protected virtual void Update()
		{
			// Pushes incubationRate through the pet's UpdateData every frame, so bound views track
			// it without an event.
			if (pet)
				pet.UpdateData("incubationRate", pet.incubationRate);
		}

		private Coroutine mMessageCoroutine = null;

		protected virtual void OnClickEquipSlot(NorneFen.GDK.UIEquipSlot uiEquipSlot)
		{
		}

		protected override void OnEndOpenAnimation()
		{
			base.OnEndOpenAnimation();

			// Bounds come from the actor's scaled radius and height once the opening animation
			// ends. This is skipped if no actor was built.
			if (ui3DRenderer && mActorRes)
				ui3DRenderer.RefreshBounds(mActorRes.scaledRadius, mActorRes.scaledHeight);
		}
		#endregion

		protected virtual void OnChangeHungry(Pet pet)
		{
			// Hunger events for other pets are ignored.
			if (pet != this.pet)
				return;

			this.UpdateData("canFeed");
			this.UpdateData("canEvolve");
			this.UpdateData("evolutionFixed");
			this.UpdateData("notEnoughEvolutionLevel");
			this.UpdateData("showDescription");
			this.UpdateData("petMessage");
        }

		protected virtual void OnChangeEquipments(string slotName, NorneFen.GDK.Item unequipped, NorneFen.GDK.Item equipped)
		{
			// Only changes to the Pet slot matter, matched ordinally against the enum name. The
			// list is rebuilt because OnBuildItemList places equipped items first.
			if (slotName.Equals(EquipSlot.Pet.ToString(), System.StringComparison.Ordinal))
			{
				RefreshItemBag();
				uiItemBag.RefreshSelectedItems();

				RefreshPet();
			}
		}

		public void RefreshItemBag()
		{
			if (!uiItemBag)
				return;

			if (petItem && petItem.itemStatus != ItemStatus.Normal)
				petItem = null;

			// When the bag is already the inventory, RebuildList is called, so a tab change still
			// reapplies IsInList.
			if (uiItemBag.itemBag != D.selfCharacter.itemInventory)
				uiItemBag.itemBag = D.selfCharacter.itemInventory;
			else
				uiItemBag.RebuildList();

			this.UpdateData();
		}

		/// <summary>
		/// The Ingredient tab is the union of food, doll scrolls and incubators. The Pet tab shows
		/// every ItemPet.
		/// </summary>
		protected virtual bool IsInList(NorneFen.GDK.Item _item)
		{
			var item = _item as Item;

			if (!item)
				return false;

			switch (this.itemBagType)
			{
				case ItemBagType.Pet:
					return item is ItemPet;

				case ItemBagType.Food:
					return item is ItemPetFood;

				case ItemBagType.Evolution:
					// The Evolution tab admits any item whose ingredient type is DollScroll,
					// whatever its class.
					return item.ingredientInfo.ingredientType == ItemIngredientType.DollScroll;

				case ItemBagType.Ingredient:
					if (item is ItemPetFood)
						return true;

					if (item.ingredientInfo.ingredientType == ItemIngredientType.DollScroll)
						return true;

					if (item is ItemIncubator)
						return true;

					break;
			}

			return false;
		}

		private void OnClickInventory(NorneFen.GDK.UIItemBagItem bagItem)
		{
			var item = bagItem.item as Item;

			if (!item)
				return;

			var itemPet = item as ItemPet;

			// A pet is selected first. The setter's RefreshPet resets the slots to that pet's
			// stored items, and the same click can then override a slot below.
			if (itemPet)
				petItem = itemPet;

			var foodItem = item as ItemPetFood;

			if (uiFoodSlot && foodItem)
			{
				uiFoodSlot.item = foodItem;

				// Stores the chosen food on the pet by template id.
				if (pet)
					pet.petFoodId = foodItem.templateId;

				this.UpdateData("canFeed", canFeed);
				this.UpdateData("showDescription", showDescription);
			}

			if (uiEvolutionSlot && item.ingredientInfo.ingredientType == ItemIngredientType.DollScroll)
			{
				uiEvolutionSlot.item = item;
				this.UpdateData("canEvolve", canEvolve);
				this.UpdateData("evolutionFixed");
				this.UpdateData("notEnoughEvolutionLevel");
				this.UpdateData("showDescription", showDescription);
			}

			var incubatorItem = item as ItemIncubator;

			// An incubator is placed only when a selected pet can incubate. Otherwise this part of
			// the click is ignored.
			if (incubatorItem && uiIncubatorSlot && pet && pet.canIncubate)
			{
				uiIncubatorSlot.item = incubatorItem;
				this.UpdateData("canIncubate", canIncubate);
			}

			// Copies the new slot contents into the observable fields so the can* flags reflect
			// this click.
			RefreshSlots();
		}
		private void OnBuildItemList(NorneFen.GDK.UIItemBag itemBag, List<NorneFen.GDK.Item> itemList)
		{
			if (D.selfCharacter == null)
				return;

			// Walks every equipment slot in enum order and inserts the admitted items at
			// increasing positions from 0. For example, an equipped pet on the Pet tab lands ahead
			// of all other entries.
			int index = 0;
			for (int i = 0; i < ObjectContainerEnum_M<NorneFen.GDK.Item, EquipSlot>.enumInfo.valueArray.Length; ++i)
			{
				var equipedItem = D.selfCharacter.itemEquipments.GetItem((EquipSlot)ObjectContainerEnum_M<NorneFen.GDK.Item, EquipSlot>.enumInfo.valueArray.GetValue(i)) as Item;

				if (!equipedItem)
					continue;

				if (IsInList(equipedItem))
					itemList.Insert(index++, equipedItem);
			}
		}

		/// <summary>
		/// A pet no longer in Normal status (sold, consumed...) is dropped first. Pass
		/// refresh3D=false when only the bag tab changed, to skip rebuilding the preview actor.
		/// </summary>
		public void RefreshPet(bool refresh3D = true)
		{
			if (petItem && petItem.itemStatus != ItemStatus.Normal)
				petItem = null;

			this.UpdateData();

			if (uiItemBag)
			{
				// The pet is marked selected only on the Pet tab. Other tabs clear the selection.
				if (petItem && itemBagType == ItemBagType.Pet)
					uiItemBag.AddSelectedItem(petItem, true);
				else
					uiItemBag.ClearSelectedItem();

				uiItemBag.RefreshSelectedItems();
			}

			// Slots are reset to the pet's stored food and incubator. The evolution slot always
			// gets ItemManager's default scroll when a pet exists, replacing any scroll chosen
			// earlier.
			if (uiFoodSlot)
				uiFoodSlot.item = pet ? pet.petFood : null;

			if (uiIncubatorSlot)
				uiIncubatorSlot.item = pet ? pet.incubator : null;

			if (uiEvolutionSlot)
				uiEvolutionSlot.item = pet ? ItemManager.instance.defaultPetEvolutionScroll : null;

			RefreshSlots();

			itemInfo.targetItem = petItem;
			itemInfo.RefreshInfo();

			if (refresh3D)
				Refresh3D();
		}

		public void Refresh3D()
		{
			if (!petParent || !ui3DRenderer)
				return;

			// mActorRes is cleared together with the children, so a null pet leaves no stale
			// actor.
			petParent.ClearChildren();
			mActorRes = null;

			if (!pet)
				return;

			// The actor is set up under petParent with the "RenderType" argument, and its level
			// effect follows the pet's generation.
			mActorRes = ui3DRenderer.SetupActor(pet.actor, petParent, "RenderType") as ActorRes;

			if (mActorRes)
				mActorRes.PlayLevelFx(pet.petGeneration);
		}

		public void RefreshSlots()
		{
			if (petItem && petItem.itemStatus != ItemStatus.Normal)
				petItem = null;

			foodItem = uiFoodSlot.item as ItemPetFood;
			// Food and incubator slots need 1 item. The evolution slot needs
			// petEvolutionData.itemCount, so a value of 3 shows a need of 3, and 0 is used without
			// data.
			uiFoodSlot.needCount = 1;

			incubatorItem = uiIncubatorSlot.item as ItemIncubator;
			uiIncubatorSlot.needCount = 1;

			evolutionItem = uiEvolutionSlot.item;
			uiEvolutionSlot.needCount = pet && pet.petEvolutionData != null ? pet.petEvolutionData.itemCount : 0;

			this.UpdateData();
		}

		private void OnClickSlot(UITemplateRef slot)
		{
		}

		#region Pet Event
		#region UI Event
		public void OnClickPetBag()
		{
			// The setter refreshes the selection for the new tab, and RefreshItemBag then rebuilds
			// the list with the new filter.
			itemBagType = ItemBagType.Pet;
			RefreshItemBag();
		}

		public void OnClickFoodBag()
		{
			itemBagType = ItemBagType.Food;
			RefreshItemBag();
		}

		public void OnClickEvolutionBag()
		{
			itemBagType = ItemBagType.Evolution;
			RefreshItemBag();
		}

		public void OnClickIngredients()
		{
			itemBagType = ItemBagType.Ingredient;
			RefreshItemBag();
		}

		public void OnClickSell()
		{
			// Opens the SellItem dialog and hands it the pet, but only when the current owner is
			// selfCharacter.
			if (!showButtonSell || !petItem)
				return;

			if (petItem.owner != D.selfCharacter)
				return;

			var dlgSell = ManagerBase<DialogManager>.instance.OpenDialog<UIDlgSellItem>("SellItem");
			dlgSell.item = petItem;
		}

		public void OnClickEquip()
		{
			if (!showButtonEquip || !petItem)
				return;

			var owner = petItem.owner;

			if (!owner || !owner.itemInventory)
				return;

			NorneFen.GDK.Item unequippedItem;

			// EquipItem returns any displaced item. If that item has no container, it goes back to
			// the inventory, and AddItemForce is used after a logged AddItem failure.
			if (!owner.itemEquipments.EquipItem(EquipSlot.Pet, petItem, out unequippedItem))
				return;

			if (unequippedItem && unequippedItem.itemContainer == null)
			{
				if (owner.itemInventory.AddItem(unequippedItem) == false)
				{
					LogMon.LogError("UIDlgMagicDoll.OnClickEquip() error : Inventory.AddItem() failed," +
						"PetItem(" + petItem.debugInfo + "), Character(" + owner.debugInfo + ") !!!");
					owner.itemInventory.AddItemForce(unequippedItem);
				}
			}

			if (uiItemBag)
				uiItemBag.RefreshSelectedItems();

			this.UpdateData();
		}

		public void OnClickUnequip()
		{
			if (!showButtonUnequip || !petItem)
				return;

			var owner = petItem.owner;

			if (!owner || !owner.itemInventory)
				return;

			// Unequipping needs a free inventory slot, and without one a popup is shown. This
			// check comes before the ownership check.
			if (owner.itemInventory.emptySlots <= 0)
			{
				ManagerBase<UIManager>.instance.AddPopupMessage("Popup/Message/Inventory/ErrorNoSlot");
				return;
			}

			if (owner != D.selfCharacter)
				return;

			if (petItem.isEquipped)
			{
				// This local holds the pet item, not the Pet instance that the property returns.
				var pet = petItem;

				owner.itemEquipments.UnequipItem(pet);
				owner.itemInventory.AddItem(pet);

				uiItemBag.AddSelectedItem(pet, true);
				uiItemBag.RefreshSelectedItems();
			}

			this.UpdateData();
		}

		public void OnClickFeed()
		{
			if (!canFeed)
				return;

			Feed(foodItem);
		}

		public void Feed(ItemPetFood foodItem, bool isTest = false)
		{
			// Returns when there is no pet, or when there is no food outside test mode.
			if (!isTest && !foodItem || !pet)
				return;

			if (!isTest && !pet.CanFeed(foodItem))
			{
				ManagerBase<UIManager>.instance.AddPopupMessage("Dialog/MagicDoll/Message/NotEnoughFood");
				return;
			}

			if (pet)
			{
				var orgExp = pet.petExp;
				var doubleExp = false;
				var levelUp = false;

				// Feed reports double exp and level-up through out parameters, and RefreshSlots
				// runs only when it returns true.
				if (pet.Feed(foodItem, out doubleExp, out levelUp))
					RefreshSlots();

				// For example, petExp going from 120 to 150 gives 30 and plays the tween. A lower
				// result gives a negative value and skips the tween.
				deltaExp = pet.petExp - orgExp;
				this.UpdateData("deltaExp", deltaExp);

				if (deltaExp > 0 && tweenerExp)
					tweenerExp.PlayClone();

				// Stops the previous message coroutine so its delayed clear cannot erase the new
				// message early.
				if (mMessageCoroutine != null)
					StopCoroutine(mMessageCoroutine);

				mMessageCoroutine = StartCoroutine(ProcessPetMessage(doubleExp ? messageGainedDoubleExp : messageGainedExp, durationGainedDoubleExp));

                this.UpdateData();
                itemInfo.RefreshInfo();

				if (levelUp)
					OnLevelUp();
			}
		}

        /// <summary>
        /// Sets the override message, waits, and then clears it, so petMessage falls back to the
        /// hunger prompt.
        /// </summary>
        private IEnumerator ProcessPetMessage(string message, float duration)
        {
            petMessage = message;
            this.UpdateData("petMessage", petMessage);

            yield return new WaitForSeconds(duration);

            petMessage = string.Empty;
            this.UpdateData("petMessage", petMessage);

            mMessageCoroutine = null;
        }

		public void OnClickIncubate()
		{
			if (!canIncubate)
				return;

			pet.Incubate(incubatorItem);
		}

		public void OnClickExtract()
		{
			// Below max level, a confirmation dialog is shown and its OK handler closes it and
			// calls Extract. At max level, extraction happens directly.
			if (!pet || !pet.canExtract)
				return;

			if (!pet.isMaxLevel)
			{
				var dlgCommon = ManagerBase<DialogManager>.instance.OpenCommonDialog() as UIDlgCommon;

				dlgCommon.showTitle = false;
				dlgCommon.text = messageConfirmExtract;
				dlgCommon.AddLabelButton("Button/Cancel", true);
				dlgCommon.AddLabelButton("Button/OK", false, (_dlg, _arg) =>
				{
					_dlg.CloseDialog();
					Extract();
				});
			}
            else
				Extract();
        }

		public void Extract()
		{
			// Checked again because the confirmation callback runs after the dialog is answered.
			if (!pet || !pet.canExtract)
				return;

			pet.Extract();

			if (incubatorSlots)
				incubatorSlots.RefreshSlots();
		}

		public void OnClickEvolve()
		{
			if (!canEvolve)
				return;

			// canEvolve only checks that a scroll is present. pet.CanEvolve decides whether it
			// suffices, and shows the NotEnoughScroll popup if not.
			if (!pet.CanEvolve(evolutionItem))
			{
				ManagerBase<UIManager>.instance.AddPopupMessage("Dialog/MagicDoll/Message/NotEnoughScroll");
				return;
			}

			StartCoroutine(ProcessEvolve(evolutionItem));
		}

		public IEnumerator ProcessEvolve(Item evolutionItem, bool isTest = false)
		{
			// isEvolving is set before the first yield, so a second start in the same frame exits
			// here.
			if (isEvolving || !canEvolve)
				yield break;

			isEvolving = true;

			if (pet)
			{
				// The wait happens only when the effect clone was created, and the clone is moved
				// to the dialog's layer.
				var fxEvolve = fxEvolvePet ? fxEvolvePet.PlayClone(evolutionSlotParent) : null;

				if (fxEvolve)
				{
					fxEvolve.SetLayer(gameObject.layer);
					yield return new WaitForSeconds(fxEvolveTime);
				}

				// Data updates tagged "PetEvolution" are paused while the result plays, so bound
				// views don't jump to the new generation before the effect reveals it. Every later
				// exit must resume them. The early break on a failed pet.Evolve comes after this
				// pause, so it resumes them before clearing isEvolving.
				ManagerBase<DataManager>.instance.PauseUpdateData("PetEvolution");

				var success = false;

				if (!evolutionItem)
				{
					// The test path without an item succeeds when Random.Range(0, 1) falls below
					// 0.5, and success raises the generation by one directly.
					success = Random.Range(0f, 1f) < 0.5f;

					if (success)
					{
						pet.petGeneration += 1;

						// Logs through the owner when it uses the system log, and otherwise
						// through the pet.
						if (pet.owner && pet.owner.useSystemLog)
							pet.owner.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Debug, "Pet.Evolve.Test").AddLogValues(pet, "Pet");
						else if (pet.useSystemLog)
							pet.AddSystemLog(NorneFen.Network.NetworkSystemLogLevel.Debug, "Pet.Evolve.Test");
					}
				}
				else
				{
					if (!pet.Evolve(evolutionItem, out success, isTest))
					{
						ManagerBase<DataManager>.instance.ResumeUpdateData("PetEvolution");
						isEvolving = false;
						yield break;
					}
				}

				// Refreshes the slots once the scroll stack reaches zero, so evolutionItem and
				// canEvolve see the empty stack.
				if (evolutionItem && evolutionItem.itemCount == 0)
					RefreshSlots();

				// Waits for the whole result sequence before resuming updates, so views see the
				// new generation only after it plays.
				yield return ProcessEvolutionResult(success);

				ManagerBase<DataManager>.instance.ResumeUpdateData("PetEvolution");

				isEvolving = false;

				this.UpdateData();
				itemInfo.RefreshInfo();
			}
		}

		public void OnLevelUp()
		{
			// Stop followed by Play restarts the animation from the beginning. The evolution
			// result animations are hidden so only one of them shows.
			if (animLevelUp)
			{
				animLevelUp.gameObject.SetActive(true);
				animLevelUp.Stop();
				animLevelUp.Play();
			}

			if (animEvolveSuccess)
				animEvolveSuccess.gameObject.SetActive(false);

			if (animEvolveFailure)
				animEvolveFailure.gameObject.SetActive(false);

			itemInfo.RefreshInfo();
		}

		public IEnumerator ProcessEvolutionResult(bool success)
		{
			// Hides the level-up animation. On success, it waits for the effect if one was cloned,
			// replays the level effect for the new generation, and shows the success animation.
			if (animLevelUp)
				animLevelUp.gameObject.SetActive(false);

			if (success)
			{
				var fxSuccess = fxResultSuccess ? fxResultSuccess.PlayClone(resultParent) : null;

				if (fxSuccess)
				{
					fxSuccess.SetLayer(gameObject.layer);
					yield return new WaitForSeconds(fxResultSuccessTime);
				}

				if (mActorRes)
					mActorRes.PlayLevelFx(pet.petGeneration);

				if (animEvolveSuccess)
				{
					animEvolveSuccess.gameObject.SetActive(true);
					animEvolveSuccess.Stop();
					animEvolveSuccess.Play();
				}

				if (animEvolveFailure)
					animEvolveFailure.gameObject.SetActive(false);
			}
			else
			{
				// Failure always waits fxResultFailureTime before showing the failure animation.
				yield return new WaitForSeconds(this.fxResultFailureTime);

				if (animEvolveSuccess)
					animEvolveSuccess.gameObject.SetActive(false);

				if (animEvolveFailure)
				{
					animEvolveFailure.gameObject.SetActive(true);
					animEvolveFailure.Stop();
					animEvolveFailure.Play();
				}
			}
		}
		#endregion
		#endregion
	}
}
