/*
 * Models an equippable item whose stat options live in three places: the networked itemOptions
 * container, a list of per-scene option sets, and itemSceneOptions, which holds the set matching
 * the owner's current scene group while the item is equipped. Options are rolled through
 * ItemOptionManager when the item becomes known. A successful enchant may roll one extra factor
 * into itemOptions through enchantOptionSpanwer and record it in the last-enchanted fields.
 * UpdateScene runs after each equipment change and either copies the matching scene options in or
 * resets them. ValidateItem repairs containers whose value operator is None.
 */
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;

namespace TORRILIO
{
    public class ItemEquipment : Item
	{
		// 네트워크 데이터 키 목록
		public enum NetworkData : int
		{
			/// <summary>
			/// Key under which itemOptions is tagged by its NetworkData attribute below.
			/// </summary>
			Options =           61,
		}

		#region : Field, Property :

		// 장비를 착용할 수 있는 슬롯
		public EquipSlot equipSlot;
		/// <summary>
		/// Optional second slot, defaulting to None; only equipSlot2Name reads it here, while
		/// comparisons and itemEquipSlot use equipSlot alone.
		/// </summary>
		public EquipSlot equipSlot2 = EquipSlot.None;
		/// <summary>
		/// Used by OnEnchanted to roll an extra factor into itemOptions after a successful enchant;
		/// when unset, no extra factor is rolled.
		/// </summary>
		public FactorSpawner enchantOptionSpanwer;

		// 장비 아이템의 옵션 분류를 나타내는 문자열
		public string optionType = string.Empty;

		// 장비 아이템 옵션 값들
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
		[NetworkData((byte)NetworkData.Options, true, false, false)]
		public ItemOptionContainer      itemOptions = new ItemOptionContainer();

		/// <summary>
		/// Working copy of the options for the owner's current scene, filled or reset by
		/// UpdateScene; unlike itemOptions it carries no NetworkData attribute.
		/// </summary>
		public ItemOptionContainer      itemSceneOptions = new ItemOptionContainer();
		[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)] // 반복문에서 리스트에 내용을 추가해주므로 Reuse 금지
		public List<ItemSceneOption>    itemSceneOptionsList = new List<ItemSceneOption>();

		/// <summary>
		/// Editor button that invokes DiceOptions; the bool itself is not read anywhere in this
		/// class.
		/// </summary>
		[EditorButton("DiceOptions")]
		public bool diceOptions;

		public override ItemType itemType
		{
			get { return ItemType.Equipment; }
		}

		public override bool isEquippable
		{
			// Requires all four conditions: the item is identified, not already worn, has an
			// owner, and that owner's status is Normal.
			get { return isUnknown == false && isEquipped == false && owner && owner.status == CharacterStatus.Normal; }
		}

		public string equipSlotName
		{
			// The localisation key is "EquipSlot/" followed by the enum member's name.
			get { return LocalizationManager.instance.Get("EquipSlot/" + equipSlot.ToString()); }
		}

		public string equipSlot2Name
		{
			get { return LocalizationManager.instance.Get("EquipSlot/" + equipSlot2.ToString()); }
		}

		public override EquipSlot itemEquipSlot
		{
			get { return equipSlot; }
		}

		public override IValueContainerEnum<Factor> displayOptionFactors
		{
			get { return itemOptions; }
		}

		public override string optionString
		{
			get
			{
				// Returns an empty string while either manager singleton is missing.
				if (LocalizationManager.instance == null || FactorManager.instance == null)
					return string.Empty;

				// A pooled builder may still hold text, so it is emptied before use and emptied
				// again before Return so the pool gets it back empty.
				StringBuilder stringBuilder = ObjectPoolManager.New<StringBuilder>();
				stringBuilder.Length = 0;
				stringBuilder.Append(FactorManager.GetDescription(itemOptions));

				for (int i = 0; i < itemSceneOptionsList.Count; ++i)
				{
					// A separator is added only when text already exists. Base text "A" and scene
					// options "B" and "C" give "A\nB\nC"; with empty base text the first scene
					// option starts the string without a leading newline.
					if (stringBuilder.Length != 0)
						stringBuilder.Append("\n");
					stringBuilder.Append(itemSceneOptionsList[i].optionString);
				}

				string result = stringBuilder.ToString();
				stringBuilder.Length = 0;
				ObjectPoolManager.Return(stringBuilder);
				return result;
			}
		}

		public override bool isBetterThanEquipped
		{
			get
			{
				// Worn items, ownerless items and owners without an equipment set are never
				// reported as better.
				if (isEquipped || owner == null || owner.itemEquipments == null)
					return false;

				ItemEquipment equipment = owner.itemEquipments.GetItem(equipSlot) as ItemEquipment;
				// An empty slot makes any item count as an upgrade.
				if (equipment == null)
					return true;
				else
					return (ItemEquipment.CompareEquipment(this, equipment) > 0);
			}
		}

		public override bool isWorseThanEquipped
		{
			get
			{
				if (isEquipped || owner == null || owner.itemEquipments == null)
					return false;

				ItemEquipment equipment = owner.itemEquipments.GetItem(equipSlot) as ItemEquipment;
				// An empty slot makes nothing count as worse, the opposite of
				// isBetterThanEquipped.
				if (equipment == null)
					return false;
				else
					return (ItemEquipment.CompareEquipment(this, equipment) < 0);
			}
		}

		#endregion

		/// <summary>
		/// 아이템의 옵션을 새로 정한다.
		/// </summary>
		public virtual void DiceOptions()
		{
			// Delegates the roll to ItemOptionManager; ItemPet overrides this to roll pet rare
			// skills instead.
			ItemOptionManager.instance.DiceOptions(this);
		}

		/// <summary>
		/// Returns item1's sell price minus item2's, so a positive result means item1 is worth
		/// more; for example, 500 against 300 gives 200. Items in different slots return 0 and
		/// therefore compare as equal.
		/// </summary>
		public static int CompareEquipment(ItemEquipment item1, ItemEquipment item2)
		{
			if (item1.equipSlot != item2.equipSlot)
				return 0;
			return item1.sellPrice.scaledCurrencyCount - item2.sellPrice.scaledCurrencyCount;
		}

		#region : Member Function :

		/// <summary>
		/// Clears both option containers when a cached instance is reused, so values from its
		/// previous use do not carry over.
		/// </summary>
		protected override void InstantiateFromCache()
		{
			base.InstantiateFromCache();
			itemOptions.Reset();
			itemSceneOptions.Reset();
		}

		protected override void OnChangeUnknown()
		{
			base.OnChangeUnknown();
			// Options are rolled only when the item changes from unknown to known.
			if (isUnknown == false)
				DiceOptions();
		}

		protected override void OnEnchanted(bool isRecovery, bool isSuccess)
		{
			base.OnEnchanted(isRecovery, isSuccess);	// 인챈트 수치의 변화로 인한 옵션들의 업데이트를 위해 base를 먼저 호출해준다.
			if (isSuccess && enchantOptionSpanwer)
			{
				// The roll uses the item grade and enchantNumber, which base has already updated;
				// OnEnchantedOption receives the rolled factor and value.
				enchantOptionSpanwer.DiceFactor(itemGrade, enchantNumber, itemOptions, OnEnchantedOption);
			}
		}

		/// <summary>
		/// Starts from the base verdict and sets resetOptions whenever any container's operator was
		/// None, defaulting that operator to Add. Non-empty itemOptions are cleared and logged, but
		/// that case alone leaves resetOptions unchanged.
		/// </summary>
		public override bool ValidateItem()
		{
			bool resetOptions = base.ValidateItem();

			if (itemOptions.HasAnyValues())
			{
				itemOptions.Reset();
				LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") itemOptions has value !!!", this);
			}
			if (itemOptions.valueOp == ValueOperator.None)
			{
				resetOptions = true;
				itemOptions.valueOp = ValueOperator.Add;
				LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") itemOptions.valueOp is None !!!", this);
			}

			if (itemSceneOptions.valueOp == ValueOperator.None)
			{
				resetOptions = true;
				itemSceneOptions.valueOp = ValueOperator.Add;
				LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") itemSceneOptions.valueOp is None !!!", this);
			}

			foreach (ItemEnchantFactor factor in enchantFactors)
			{
				if (factor.valueOp == ValueOperator.None)
				{
					resetOptions = true;
					factor.valueOp = ValueOperator.Add;
					LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") enchantFactors.valueOp is None !!!", this);
				}
			}

			foreach (ItemSceneOption sceneOpion in itemSceneOptionsList)
			{
				if (sceneOpion.itemOptions.valueOp == ValueOperator.None)
				{
					resetOptions = true;
					sceneOpion.itemOptions.valueOp = ValueOperator.Add;
					LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") itemSceneOptionsList.valueOp is None !!!", this);
				}
				// Each option set inside a scene option gets the same None-to-Add check.
				foreach (ItemOptionContainer options in sceneOpion.itemOptionsList)
				{
					if (options.valueOp == ValueOperator.None)
					{
						resetOptions = true;
						options.valueOp = ValueOperator.Add;
						LogMon.LogError("Item.ValidateItem() error : Item (" + debugInfo + ") itemSceneOptionsList.valueOp is None !!!", this);
					}
				}
			}

			return resetOptions;
		}

		/// <summary>
		/// Callback for DiceFactor that stores the last rolled factor and value on the item.
		/// </summary>
		void OnEnchantedOption(Factor factor, float value)
		{
			lastEnchantedOptionFactor = factor;
			lastEnchantedOptionValue = value;
		}

		protected override void Awake()
		{
			base.Awake();
		}

		protected override void OnChangeEquipments(IItemEquipments oldEquipments)
		{
			base.OnChangeEquipments(oldEquipments);
			// Re-evaluates scene options, because the equip state or the owner may have changed.
			UpdateScene();
		}

		protected override void OnChangeEnchantNumber()
		{
			base.OnChangeEnchantNumber();

			// Keeps each scene option's enchantNumber in step with the item's.
			for (int i = 0; i < itemSceneOptionsList.Count; ++i)
				itemSceneOptionsList[i].enchantNumber = enchantNumber;
		}

		public override void CopyFrom(NorneFen.GDK.Item sourceItem)
		{
			base.CopyFrom(sourceItem);

			ItemEquipment sourceEquipment = sourceItem as ItemEquipment;
			// sourceItem must be an ItemEquipment, because the as-cast yields null otherwise and
			// the next line dereferences it.
			itemOptions.ApplyValues(sourceEquipment.itemOptions, true);
		}

		public override void OnPostReceive(ResponsePacket response)
		{
			base.OnPostReceive(response);

			// Once network data is applied, the received itemOptions values are pushed to whatever
			// they affect.
			itemOptions.UpdateAffectees();
		}

		public override void OnRequestDeleteNetworkData(RequestPacket request)
		{
			base.OnRequestDeleteNetworkData(request);

			// Deleting network data for an item still in Normal status is logged as an error, but
			// base has already handled the request.
			if (itemStatus == ItemStatus.Normal)
			{
				LogMon.LogError("ItemEquipment.OnRequestDeleteNetworkData() error : ItemStatus is Normal, Item (" + debugInfo + ")");
			}
		}

		/// <summary>
		/// Returns the first scene option whose groups contain sceneGroup, so list order decides
		/// overlapping groups; returns null when nothing matches.
		/// </summary>
		public ItemOptionContainer GetSceneOption(SceneGroup sceneGroup)
		{
			for (int i = 0; i < itemSceneOptionsList.Count; ++i)
			{
				if (itemSceneOptionsList[i].sceneGroups.Contains(sceneGroup))
					return itemSceneOptionsList[i].itemOptions;
			}

			return null;
		}

		public void UpdateScene()
		{
			// 장착중일 경우에만 해당 사냥터 옵션을 설정해준다.
			ItemOptionContainer sceneOptions = null;
			if (isEquipped && owner && owner.actor.scene) // 아직 spawn이 안되었을 수 있으니까 currentMap이 아니라 actor로 체크한다
				sceneOptions = GetSceneOption(owner.actor.scene.sceneGroup);

			if (sceneOptions != null)
			{
				// Copies both the values and the operator of the matching set.
				itemSceneOptions.ApplyValues(sceneOptions, true);
				itemSceneOptions.valueOp = sceneOptions.valueOp;
			}
			else
			{
				// With no match, no scene, or an unequipped item, the values are cleared and the
				// operator goes back to Add.
				itemSceneOptions.Reset();
				itemSceneOptions.valueOp = ValueOperator.Add;
			}
			itemSceneOptions.dirty = true;
			itemSceneOptions.UpdateValues(false);
		}

		#endregion
	}
}
