/*
 * Runs a town tutorial with the Tyler speaker, but only while the hunting bag holds at least one
 * unidentified equipment item. IsProperTutorial decides eligibility, and the UnknownItem input
 * highlights the first unidentified item in the inventory bag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using NorneFen;
using NorneFen.GDK;

namespace TORRILIO
{
    [Serializable]
    public class TutorialStep_Return : TutorialStep
    {
        /// <summary>
        /// Scratch list reused by IsProperTutorial and cleared after each check.
        /// </summary>
        private List<ItemEquipment> mEquipmentItems = new List<ItemEquipment>();

        /// <summary>
        /// Sets selectedItem from the found UI item and, when there is one, makes it the dialog
        /// input target and copies the item onto the returned object. Other inputs go to the base
        /// handler.
        /// </summary>
        protected override IEnumerator _ProcessCustomInput(string inputName) {
            if (inputName == "UnknownItem") {
                UIItemBagItem bagItem = inventory.uiItemBag.FindBagItem<Item>(x => x.isUnknown) as UIItemBagItem;
                UIItem foundItem = (bagItem ? bagItem.uiItem as UIItem : null);

                selectedItem = (foundItem ? foundItem.item : null);

                if (selectedItem)
                {
                    UIItem uiItem = dialog.SetupInputObject<UIItem>(foundItem, true, true);

                    if (uiItem)
                    {
                        uiItem.item = foundItem.item;
                    }
                }
            } else {
                yield return base._ProcessCustomInput(inputName);
            }
        }

        public override void Release()
        {
            base.Release();
        }

        public override bool IsProperTutorial(Scene scene)
        {
            if (!base.IsProperTutorial(scene))
            {
                return false;
            }

            // 배낭이 비어있는 상태면
            if ((D.selfCharacter.huntingBag.occupiedSlots <= 0) || !scene.sceneOptions.isTown)
            {
                return false;
            }

            mEquipmentItems.Clear();
            D.selfCharacter.huntingBag.FindItems<ItemEquipment>(x => x.isUnknown, mEquipmentItems);
            // 획득한 아이템이 없으면
            if (mEquipmentItems.Count == 0)
            {
                return false;
            }

            mEquipmentItems.Clear();

            return true;
        }

        protected override IEnumerator _ProcessTutorial()
        {
            speaker = "Tyler";

            yield return ProcessTutorial("Tutorial/Return", "Bottom");
        }
    }
}
