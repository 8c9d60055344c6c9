/*
 * Extends the base item manager with grade sprites and colours, special item templates, inspector
 * buttons and a purchase prompt for empty shortcuts. At Start it prepares the price and in-app
 * product data of every Item template. It also gathers the enchant types named by unfixable
 * ingredients into unfixableTypeList, which IsUnfixable answers from. A handler registered in
 * OnPostAwake and removed in OnDestroy reacts when a shortcut is used with zero count. For
 * CC-priced items it opens a buy dialog whose Yes button opens the shop filtered to that template.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using UnityEngine;

namespace TORRILIO
{
    public class ItemManager : NorneFen.GDK.ItemManager
    {
        [Preview]
        public Sprite unknownOverlay;

        [DataObservable]
        public int maxDollPoint = 100;

        /// <summary>
        /// Indexed by (int)ItemGrade in GetGradeSprite; a grade past the array length throws.
        /// </summary>
        public Sprite[] itemGradeSprites = new Sprite[6];

        [AdvancedList("", true)]
        public Color[] itemGradeColor = new Color[6];

        [Template(typeof(ItemTicket))]
        public ItemTicket monsterTicketItem;

        [Template(typeof(ItemTicket))]
        public ItemTicket pkTicketItem;

        [Template(typeof(ItemPetFood))]
        public ItemPetFood defaultPetFood;

        [Template(typeof(ItemIngredient))]
        public ItemIngredient defaultPetEvolutionScroll;

        [Template(typeof(Item))]
        public Item itemDollPart;

        /// <summary>
        /// Filled only in Start, so IsUnfixable returns false for every type until Start has run;
        /// being non-serialized, it is always rebuilt from the templates.
        /// </summary>
        [NonSerialized]
        public HashSet<string> unfixableTypeList = new HashSet<string>();

        public List<string> enchantTypeList = new List<string>();

        private StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Inspector buttons that invoke the methods of the same names; the bool values are not
        /// read here.
        /// </summary>
        [EditorButton("CheckValidation")]
        public bool checkValidation;

        [EditorButton("TestAddMonsterTicket")]
        public bool testAddMonsterTicket;

        [EditorButton("SetupBatch")]
        public bool setupBatch;

        private EnumTypeInfo<EquipSlot> mEquipSlotEnum = new EnumTypeInfo<EquipSlot>();

        /// <summary>
        /// Null when the base singleton is not this subclass.
        /// </summary>
        public static ItemManager instance => NorneFen.GDK.ItemManager.instance as ItemManager;

        public override Type templateDataType => typeof(Item);

        public void CheckValidation()
        {
            foreach (Item templatePrefab in templatePrefabs)
            {
                templatePrefab.ValidateItem();
            }
        }

        /// <summary>
        /// Plays the monster ticket effect on the target info UI when that UI exists, then posts a
        /// pickup message for one ticket to the local character, using Guid.Empty as the id.
        /// </summary>
        public void TestAddMonsterTicket()
        {
            if ((bool)monsterTicketItem)
            {
                if ((bool)UITargetInfo.instance)
                {
                    UITargetInfo.instance.PlayMonsterTicket();
                }

                ConsoleManager.instance.AddMessage_PickupItem(D.selfCharacter, monsterTicketItem, Guid.Empty, 1);
            }
        }

        public void SetupBatch()
        {
            foreach (Item templatePrefab in templatePrefabs)
            {
                templatePrefab.SetupEnchant();
            }
        }

        public static List<string> GetEnchantTypeList()
        {
            return instance.enchantTypeList;
        }

        public override void OnPostAwake()
        {
            base.OnPostAwake();
            // Paired with the removal in OnDestroy so a destroyed manager does not stay in the
            // static callback list.
            ItemShortcutSlot.onUseZeroCountShortcut.Add(OnZeroCountShortcut);
        }

        protected virtual void Start()
        {
            // Every Item template gets its price and in-app products set up. Only templates whose
            // ingredient info has unfixEnchant then add the enchant types of each of their enchant
            // ingredients.
            for (int i = 0; i < templateList.Count; i++)
            {
                Item item = templateList[i] as Item;
                if (!item)
                {
                    continue;
                }

                item.SetupItemPrice();
                item.SetupIAPProducts();
                if (!item.ingredientInfo.unfixEnchant)
                {
                    continue;
                }

                foreach (ItemEnchantIngredient item2 in item.ingredientInfo)
                {
                    foreach (string enchantType in item2.enchantTypeList)
                    {
                        if (!unfixableTypeList.Contains(enchantType))
                        {
                            unfixableTypeList.Add(enchantType);
                        }
                    }
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ItemShortcutSlot.onUseZeroCountShortcut.Remove(OnZeroCountShortcut);
        }

        public string GetItemDisplayname(Item item)
        {
            return GetItemDisplayname(item.templateName, item.itemGrade, item.displayEnchant, item.isFixedEnchant);
        }

        /// <summary>
        /// Builds a rich-text colour tag from the grade colour's hex RGB, for example
        /// colour=#FF0000 for a pure red grade. Inside it come the localized template name, or the
        /// raw name when no LocalizationManager exists, then the enchant suffix if there is one.
        /// </summary>
        public string GetItemDisplayname(string templateName, ItemGrade itemGrade, string displayEnchant, bool isFixedEnchant = false)
        {
            sb.Length = 0;
            sb.Append("<color=#").Append(GetGradeColorString(itemGrade)).Append(">");
            sb.Append(LocalizationManager.instance ? LocalizationManager.instance.Get(templateName) : templateName);
            if (!string.IsNullOrEmpty(displayEnchant))
            {
                sb.Append(displayEnchant);
            }

            sb.Append("</color>");
            return sb.ToString_GC();
        }

        public Sprite GetGradeSprite(ItemGrade grade)
        {
            return itemGradeSprites[(int)grade];
        }

        public string GetGradeColorString(ItemGrade grade)
        {
            return ColorUtility.ToHtmlStringRGB(itemGradeColor[(int)grade]);
        }

        public bool IsUnfixable(string enchantType)
        {
            return unfixableTypeList.Contains(enchantType);
        }

        /// <summary>
        /// After the base setup, every new instance starts with Normal status.
        /// </summary>
        protected override void OnCreateInstance(NorneFen.GDK.Item inst)
        {
            base.OnCreateInstance(inst);
            (inst as Item).itemStatus = ItemStatus.Normal;
        }

        protected override void OnRemoveInstance(NorneFen.GDK.Item inst)
        {
            base.OnRemoveInstance(inst);
        }

        /// <summary>
        /// Splits stacks into single-count items and appends them to pieces without clearing it.
        /// Each original is added as is, plus one new instance of its template with a fresh Guid
        /// and the same isUnknown for each extra unit; the original's count is set to 1 last. An
        /// item with itemCount 3 yields itself and two new items, all with count 1.
        /// </summary>
        public void ToPieces(List<Item> pieces, params Item[] itemInstances)
        {
            for (int i = 0; i < itemInstances.Length; i++)
            {
                Item item = itemInstances[i];
                pieces.Add(item);
                for (int j = 0; j < item.itemCount - 1; j++)
                {
                    Item item2 = instance.CreateInstance(item.templateId, Guid.NewGuid()) as Item;
                    item2.itemCount = 1;
                    item2.isUnknown = item.isUnknown;
                    item2.SetupItem();
                    pieces.Add(item2);
                }

                item.itemCount = 1;
            }
        }

        /// <summary>
        /// Only items priced in CC currency get the purchase prompt; other zero-count uses do
        /// nothing here.
        /// </summary>
        protected virtual void OnZeroCountShortcut(NorneFen.GDK.ItemShortcutSlot slot)
        {
            Item item = slot.itemShortcut.item as Item;
            if ((bool)item && item.price != null && item.price.currencyType == CurrencyType.CC)
            {
                AskBuyNotEnoughItem(item);
            }
        }

        /// <summary>
        /// Fills the common dialog with localized texts formatted from the item's template name and
        /// description. It stores the item on the dialog for the Yes callback and returns the
        /// dialog so callers can adjust it further.
        /// </summary>
        public UIDlgCommon AskBuyNotEnoughItem(Item item)
        {
            UIDlgCommon uIDlgCommon = DialogManager.instance.OpenCommonDialog() as UIDlgCommon;
            uIDlgCommon.title = LocalizationManager.instance.FormatLocalized("Dialog/NotEnoughItem/Title", item.templateName);
            uIDlgCommon.text = LocalizationManager.instance.FormatLocalized("Dialog/NotEnoughItem/Content", item.templateName);
            uIDlgCommon.text3 = LocalizationManager.instance.FormatLocalized("Dialog/NotEnoughItem/Description", item.description);
            uIDlgCommon.item = item;
            uIDlgCommon.AddLabelButton("Button/No", isCancel: true);
            uIDlgCommon.AddLabelButton("Button/Yes", isCancel: false, OnConfirmBuyItem);
            return uIDlgCommon;
        }

        private void OnConfirmBuyItem(DialogBase dlg, object arg)
        {
            UIDlgCommon uIDlgCommon = dlg as UIDlgCommon;
            // The item is read from the dialog before the dialog closes. The shop then opens on
            // the item's category with a filter that keeps only entries of the same template.
            Item item = uIDlgCommon.item;
            uIDlgCommon.CloseDialog();
            UIDlgItemShop uIDlgItemShop = DialogManager.instance.OpenDialog<UIDlgItemShop>("Shop");
            uIDlgItemShop.itemCategory = item.itemCategory;
            uIDlgItemShop.SetupShop(0, ItemShop.None, (Item x) => x.templateId == item.templateId);
        }

        /// <summary>
        /// Lists each EquipSlot name with its underlying value ahead of the base admin view.
        /// </summary>
        public override void OnDrawAdmin()
        {
            for (int i = 0; i < mEquipSlotEnum.nameArray.Length; i++)
            {
                UnityGUI.Label($"{mEquipSlotEnum.nameArray[i]} - {mEquipSlotEnum.valueArray.GetValue(i)}");
            }

            base.OnDrawAdmin();
        }
    }
}
