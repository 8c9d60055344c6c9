/*
 * Runs a town tutorial step that takes the self character through the inventory, buying a potion,
 * buying a helmet and then heading to the ruins. After the step ends, it also buys and equips
 * anything still missing. _ProcessTutorial plays the sections in a fixed order, and the potion and
 * helmet sections are skipped once the serialized boughtPotion or boughtHelmet flag is set. The
 * buy input tag sets those flags from the selected item's template, or Release sets them after
 * buying on a completed step, and every flag change is saved and flushed. The custom input and
 * custom tutorial handlers point selectedItem, inventorySlot and shopItem at the UI entry the
 * dialog highlights next.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;
using NorneFen.Network;
using NorneFen.UI;

namespace TORRILIO
{
    [Serializable]
    public class TutorialStep_Chastel : TutorialStep
    {
        /// <summary>
        /// Saved with the step data, so a resumed tutorial skips the potion section and Release
        /// does not buy a second potion.
        /// </summary>
        [JsonProperty]
        public bool boughtPotion;
        /// <summary>
        /// Saved with the step data for the same reason as boughtPotion, but for the helmet section
        /// and purchase.
        /// </summary>
        [JsonProperty]
        public bool boughtHelmet;

        /// <summary>
        /// Template and count that Release buys. The buy tag and the shop and bag lookups also
        /// match items against its templateGuid.
        /// </summary>
        public ItemReferer basicPotion = new ItemReferer();
        /// <summary>
        /// Helmet template and count. It is also used to find the helmet in the inventory for
        /// equipping and to choose the shop category.
        /// </summary>
        public ItemReferer leatherHelmet = new ItemReferer();

        /// <summary>
        /// Clears both purchase flags along with the base state, so a reset step plays both shop
        /// sections again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            boughtPotion = false;
            boughtHelmet = false;
        }

        public override void Release()
        {
            base.Release();

            NorneFen.GDK.Item unequipped;

            // When the right hand is empty, this equips the first inventory item that fits and is
            // equippable there. This re-arms the weapon that ProcessInventory moved to the
            // inventory.
            if (!D.selfCharacter.itemEquipments.GetItem(EquipSlot.RightHand))
            {
                List<ItemEquipment> weapons = new List<ItemEquipment>();
                D.selfCharacter.itemInventory.FindItems<ItemEquipment>((x) => (x.equipSlot == EquipSlot.RightHand)
                                                                                    && (D.selfCharacter.itemEquipments.IsEquippable(EquipSlot.RightHand, x)),
                                                                        weapons);
                if (weapons.Count > 0)
                {
                    D.selfCharacter.itemEquipments.EquipItem(EquipSlot.RightHand, weapons[0], out unequipped);
                }
            }

            // Purchases are granted only for a completed step. Each buy charges the unit price
            // times the count, e.g. a unit price of 10 and a count of 3 gives a scaled currency
            // count of 30.
            if (isComplete)
            {
                if (!boughtPotion)
                {
                    Item item = basicPotion.item as Item;

                    // The flag is set, saved and flushed only when BuyItem returns true, so a
                    // failed purchase is tried again on a later Release.
                    if (D.selfCharacter.BuyItem(item, basicPotion.itemCount, new ItemPrice(item.price.currencyType, item.price.scaledCurrencyCount * basicPotion.itemCount, item.price.itemCount)))
                    {
                        boughtPotion = true;
                        SaveData(true);
                        NetworkDataContainerExtension.FlushNetworkData();
                    }
                }

                if (!boughtHelmet)
                {
                    Item item = leatherHelmet.item as Item;

                    if (D.selfCharacter.BuyItem(item, leatherHelmet.itemCount, new ItemPrice(item.price.currencyType, item.price.scaledCurrencyCount * leatherHelmet.itemCount, item.price.itemCount)))
                    {
                        boughtHelmet = true;
                        SaveData(true);
                        NetworkDataContainerExtension.FlushNetworkData();
                    }
                }

                // Equips only into an empty head slot, and only when the first inventory item with
                // the helmet template exists and is equippable.
                if (!D.selfCharacter.itemEquipments.GetItem(EquipSlot.Head))
                {
                    List<ItemEquipment> helmets = new List<ItemEquipment>();
                    D.selfCharacter.itemInventory.FindItems<ItemEquipment>(leatherHelmet.templateGuid, helmets);

                    if ((helmets.Count > 0) && (helmets[0]) && (helmets[0].isEquippable))
                    {
                        D.selfCharacter.itemEquipments.EquipItem(EquipSlot.Head, helmets[0], out unequipped);
                    }
                }
            }

            // Clears the selection left behind by the shop and inventory handlers.
            selectedItem = null;

            // Raises the hunting help popup for the self character and opens it on its first tab
            // when a popup comes back.
            PopupEventHelp popupHelp = EventManager.instance.ThrowPopupEvent<PopupEventHelp>("Help.Hunting", D.selfCharacter);

            if (popupHelp)
            {
                popupHelp.tabIndex = 0;
            }
        }

        /// <summary>
        /// Adds a town-only condition on top of the base eligibility checks.
        /// </summary>
        public override bool IsProperTutorial(Scene scene)
        {
            return base.IsProperTutorial(scene) && scene.sceneOptions.isTown;
        }

        /// <summary>
        /// Each section waits for the previous one to finish. Outside the Town scene group, nothing
        /// plays.
        /// </summary>
        protected override IEnumerator _ProcessTutorial()
        {
            if (D.selfScene.sceneGroup == SceneGroup.Town)
            {
                speaker = "Tyler";

                yield return ProcessIntro();
                yield return ProcessInventory();
                yield return ProcessPotion();
                yield return ProcessHelmet();
                yield return ProcessSinkRuins();
            }
        }

        /// <summary>
        /// For the buy tag, the base handler runs first, then the selected item's template decides
        /// which flag to set. One frame passes before the flag is saved and flushed.
        /// </summary>
        protected override IEnumerator _ProcessInputTag(string tagName, string tagArg) 
        {
            if(tagName == "Tutorial_Buy_Buy")
            {
                yield return base._ProcessInputTag(tagName, tagArg);
                // 물약 또는 투구가 선택되 있다면
                if (selectedItem.templateId == basicPotion.templateGuid)
                {
                    boughtPotion = true;
                } else if (selectedItem.templateId == leatherHelmet.templateGuid)
                {
                    boughtHelmet = true;
                }

                yield return null;

                SaveData(true);
                NetworkDataContainerExtension.FlushNetworkData();
            } else
            {
                yield return base._ProcessInputTag(tagName, tagArg);
            }
        }

        /// <summary>
        /// For Shop_PurchasedPotion, this finds the potion in the shop dialog's item bag, makes its
        /// UI item the dialog's input target and copies the selected item onto the returned object.
        /// Other inputs go to the base handler.
        /// </summary>
        protected override IEnumerator _ProcessCustomInput(string inputName) {
            if (inputName == "Shop_PurchasedPotion")
            {
                UIItemBagItem bagItem = UIDlgItemShop.instance.uiItemBag.FindBagItem<ItemUsable>(x => x.templateId == basicPotion.templateGuid) as UIItemBagItem;
                inventorySlot = bagItem ? bagItem.uiItem as UIItem : null;
                selectedItem = inventorySlot ? inventorySlot.item : null;

                if (inventorySlot)
                {
                    UIItem uiItem = dialog.SetupInputObject<UIItem>(inventorySlot, true, false);

                    if (uiItem)
                    {
                        uiItem.item = selectedItem;
                    }
                }
            } else
            {
                yield return base._ProcessCustomInput(inputName);
            }
        }

        protected override IEnumerator _ProcessTutorialCustom(string customName)
        {
            // CheckWeapon selects the first right-hand equipment in the inventory bag and plays
            // the knife sub-tutorial when equipItem is equippable.
            if (customName == "CheckWeapon")
            {
                UIItemBagItem bagItem = inventory.uiItemBag.FindBagItem<ItemEquipment>(x => x.equipSlot == EquipSlot.RightHand) as UIItemBagItem;
                inventorySlot = bagItem ? bagItem.uiItem as UIItem : null;
                selectedItem = inventorySlot ? inventorySlot.item : null;

                if (equipItem && equipItem.isEquippable)
                {
                    yield return ProcessTutorial("Tutorial/Chastel/Inventory/Knife", "Upper");
                }
            }

            // This is a separate if rather than an else-if, so CheckWeapon also falls into the
            // final else and runs the base handler afterwards.
            if (customName == "CheckHelmet")
            {
                UIItemBagItem bagItem = inventory.uiItemBag.FindBagItem<ItemEquipment>(x => x.templateId == leatherHelmet.templateGuid) as UIItemBagItem;
                inventorySlot = bagItem ? bagItem.uiItem as UIItem : null;
                selectedItem = inventorySlot ? inventorySlot.item : null;
            } else if (customName == "OpenShopEtc")
            {
                // Finds the potion's shop entry; selectedItem becomes the item behind that entry's
                // price.
                UIShopListItem listItem = shop.uiShopList.FindListItem<ItemUsable>((x) => x.templateId == basicPotion.templateGuid);
                shopItem = listItem;
                selectedItem = shopItem ? shopItem.itemPrice.parentItem : null;
            } else if (customName == "OpenShopEquipment")
            {
                // Switches the shop to the helmet's item category before searching the list for
                // the helmet's entry.
                shop.itemCategory = (leatherHelmet.item as Item).itemCategory;

                UIShopListItem listItem = shop.uiShopList.FindListItem<ItemEquipment>((x) => x.templateId == leatherHelmet.templateGuid);
                shopItem = listItem;
                selectedItem = shopItem ? shopItem.itemPrice.parentItem : null;

                // 돈이 모자라면 돈을 준다.
                if (D.selfCharacter.gold < (ulong)equipItem.price.scaledCurrencyCount)
                {
                    D.selfCharacter.gold = (ulong)equipItem.price.scaledCurrencyCount;
                }
            } else if (customName == "OpenItemDetail")
            {
                // Keeps the detail dialog open after equipping. ProcessInventory and ProcessHelmet
                // read closeOnEquip to decide whether to close that dialog themselves.
                yield return base._ProcessTutorialCustom(customName);

                UIDlgItemDetail.instance.closeOnEquip = false;
            }
            else
            {
                yield return base._ProcessTutorialCustom(customName);
            }
        }

        IEnumerator ProcessIntro()
        {
            yield return ProcessTutorial("Tutorial/Chastel/Intro", "Bottom");
        }

        IEnumerator ProcessInventory()
        {
            // 무기 개체가 있다면 잠시 인벤토리로 보낸다.
            Item weapon = D.selfCharacter.itemEquipments.UnequipItem(EquipSlot.RightHand) as Item;
            // AddItem runs only when something was actually unequipped. Release later re-equips a
            // right-hand item if the slot is still empty.
            if (weapon)
            {
                D.selfCharacter.itemInventory.AddItem(weapon);
            }

            // After the section and its dialog finish, the detail dialog is closed only while
            // closeOnEquip is set, followed by the manager's dialog gap wait. The inventory dialog
            // closes after that.
            yield return ProcessTutorial("Tutorial/Chastel/Inventory", "Upper");
            yield return ProcessCloseDialog();
            if (UIDlgItemDetail.instance && UIDlgItemDetail.instance.closeOnEquip)
            {
                UIDlgItemDetail.instance.CloseDialog();
                yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
            }

            if (inventory)
            {
                inventory.CloseDialog();
            }
            selectedItem = null;
        }

        IEnumerator ProcessPotion()
        {
            // Already bought, whether earlier in this run or from saved data, so a resumed
            // tutorial goes straight on to the helmet.
            if (boughtPotion)
            {
                yield break;
            }

            yield return ProcessTutorial("Tutorial/Chastel/Potion", "Upper");
            yield return ProcessCloseDialog();
            selectedItem = null;
        }

        IEnumerator ProcessHelmet()
        {
            // Already bought, so a resumed tutorial goes straight on to the ruins section.
            if (boughtHelmet)
            {
                yield break;
            }

            // Uses the same close sequence as ProcessInventory, because the helmet section may
            // leave the detail and inventory dialogs open.
            yield return ProcessTutorial("Tutorial/Chastel/Helmet", "Upper");
            yield return ProcessCloseDialog();
            if (UIDlgItemDetail.instance && UIDlgItemDetail.instance.closeOnEquip)
            {
                UIDlgItemDetail.instance.CloseDialog();
                yield return UnityUtil.WaitForSeconds(TutorialManager.instance.dialogGapTime, true);
            }

            if (inventory)
            {
                inventory.CloseDialog();
            }
            selectedItem = null;
        }

        IEnumerator ProcessSinkRuins()
        {
            yield return ProcessTutorial("Tutorial/Chastel/SinkRuins", "Bottom");
        }
    }
}
