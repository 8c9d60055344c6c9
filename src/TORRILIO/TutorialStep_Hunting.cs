/*
 * Runs the first-hunt tutorial in the ruins. It warps the self character and a chosen spawned
 * monster into place, changes the monster's stats, waits for an HP potion to change in the
 * inventory and then for the reward item to reach the hunting bag. _ProcessTutorial hooks the
 * hunting bag callbacks, then runs ProcessMove, ProcessPotion and, while unrewarded,
 * ProcessPickItem in order. The callbacks flip mHpPotionUsed and isRewarded, which the waiting
 * loops poll each frame. The "Tutorial" time scale is set to zero around dialogs and removed for
 * play. Release removes it, unhooks the callbacks, restores input and backed-up stats, and grants
 * the drop itself if it never arrived.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorneFen;
using NorneFen.GDK;
using NorneFen.UI;
using NorneFen.Network;

namespace TORRILIO
{
    [Serializable]
    public class TutorialStep_Hunting : TutorialStep
    {
        /// <summary>
        /// Saved with the step data. Once it is true, _ProcessTutorial neither seeds the reward
        /// drop nor waits for pickup, and Release grants nothing.
        /// </summary>
        [JsonProperty]
        public bool isRewarded;

        /// <summary>
        /// Template whose id is used to find the already spawned monster that gets moved into the
        /// tutorial spot.
        /// </summary>
        [Template(typeof(Character))]
        public Character firstHuntingMonster;
        /// <summary>
        /// Multipliers applied to the monster's base physical damage and defense in ProcessMove,
        /// e.g. a base damage of 50 becomes 60 with 1.2, and a defense of 100 becomes 80 with 0.8.
        /// </summary>
        public float firstMonsterDamageScale = 1.2f;
        public float firstMonsterDefenseScale = 0.8f;
        /// <summary>
        /// Drop template and count. It is copied into the manager's reward drop while unrewarded,
        /// and Release creates it directly as a fallback.
        /// </summary>
        public ItemReferer firstDropItem = new ItemReferer();

        /// <summary>
        /// Spawned monster found in ProcessMove. Tutorial_AutoPlay makes its actor the target.
        /// </summary>
        private Character mFirstMonsterInstance;
        /// <summary>
        /// Stats read before scaling. Reset zeroes them, and Release restores them only when both
        /// are above zero.
        /// </summary>
        private float mBackupDamage;
        private float mBackupDefense;
        /// <summary>
        /// The reward item; the hunting bag callbacks compare items to it by reference to detect
        /// its arrival.
        /// </summary>
        private Item mRewardedItem;
        public Guid firstHuntingMonsterGuid
        {
            get
            {
                // Guid.Empty when no monster template is assigned.
                return firstHuntingMonster ? firstHuntingMonster.templateId : Guid.Empty;
            }
        }

        /// <summary>
        /// Input component disabled for the scripted setup, enabled only for the walk in
        /// MoveToTarget, and re-enabled by Release.
        /// </summary>
        PlayerControllerInput controllerInput;
        Vector3 playerPosition
        {
            get
            {
                return D.selfCharacter.position;
            }
        }

        Scene playerScene
        {
            get
            {
                return DataProxy.instance.currentScene;
            }
        }
        
        /// <summary>
        /// Clears the backups, the cached input, the reward reference and both flags, so a replayed
        /// step starts from nothing.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            mBackupDamage = 0.0f;
            mBackupDefense = 0.0f;
            mRewardedItem = null;
            isRewarded = false;
            controllerInput = null;
            mHpPotionUsed = false;
        }

        /// <summary>
        /// Adds a SinkRuins scene group condition on top of the base eligibility checks.
        /// </summary>
        public override bool IsProperTutorial(Scene scene)
        {
            return base.IsProperTutorial(scene)
                && (scene.sceneGroup == SceneGroup.SinkRuins);
        }

        /// <summary>
        /// Keeps the rewarded item so the hunting bag callbacks can recognise it when it is added.
        /// </summary>
        public override void OnRewarded(Item item)
        {
            base.OnRewarded(item);
            mRewardedItem = item;
        }

        protected override IEnumerator _ProcessInputTag(string tagName, string tagArg) 
        {
            // Hands control back to the game: it removes the freeze, hides the dialog, starts auto
            // play and AI, and targets the first monster when one was found. After one frame, the
            // dialog objects are cleared and the self character is made targetable again.
            if(tagName == "Tutorial_AutoPlay")
            {
                // 튜토리얼 타임스케일을 제거하고
                TimerManager.RemoveTimeScale("Tutorial");
                // 오토플레이를 시작하고
                dialog.showDialog = false;
                dialog.showBackground = false;
                D.selfController.ToggleAutoPlay();
                D.selfController.PlayAi();
                // 1번 몹을 타겟으로 지정한다.
                if (mFirstMonsterInstance) D.selfController.targetActor = mFirstMonsterInstance.actor;

                yield return null;
                dialog.ClearObjects();
                D.selfCharacter.actor.unTargettable = false;
            } else
            {
                yield return base._ProcessInputTag(tagName, tagArg);
            }
        }

        protected override IEnumerator _ProcessCustomInput(string inputName) {
            // Highlights the pickup entry for the drop item in the first console, when that entry
            // exists.
            if (inputName == "PickupItem") {
                NorneFen.UI.UIConsoleItem consoleItem = UIConsole.instanceList[0].FindConsoleItem<ConsoleItem_PickupItem>(x => x.itemTemplateId == firstDropItem.templateGuid);

                if (consoleItem) {
                    dialog.SetupInputObject(consoleItem.gameObject, true, false);
                }
            } else if (inputName == "UnknownItem") {
                UIItemBagItem bagItem = inventory.uiItemBag.FindBagItem<Item>(x => x.isUnknown) as UIItemBagItem;
                UIItem foundItem = (bagItem ? bagItem.uiItem as UIItem : null);

                if (foundItem) {
                    UIItem uiItem = dialog.SetupInputObject<UIItem>(foundItem, true, false);

                    if (uiItem)
                    {
                        uiItem.item = foundItem.item;
                    }
                }
            } else {
                yield return base._ProcessCustomInput(inputName);
            }
        }

        protected override IEnumerator _ProcessCustomWait(string waitName)
        {
            // Lets the player walk: the freeze is removed, the target mark is shown, and input is
            // enabled with hover UI ignored. Each frame then checks whether the player's position
            // is inside the target zone. If the scene or its resources go away, the wait ends
            // without further changes.
            if(waitName == "MoveToTarget")
            {
                yield return ProcessCloseDialog();
                TimerManager.RemoveTimeScale("Tutorial");

                if (playerScene.sceneRes.tutorialTargetMark)
                {
                    playerScene.sceneRes.tutorialTargetMark.SetActive(true);
                }

                controllerInput.enabled = true;
                controllerInput.ignoreHoverUi = true;

                while (!playerScene.sceneRes.tutorialTargetZone.Contains(playerPosition))
                {
                    yield return null;

                    if (!playerScene || !playerScene.sceneRes)
                    {
                        yield break;
                    }
                }

                // On arrival, input is turned off again, the mark is hidden and movement stops.
                // One frame later the game is frozen for the next dialog.
                controllerInput.ignoreHoverUi = false;

                controllerInput.enabled = false;

                if (playerScene.sceneRes.tutorialTargetMark)
                {
                    playerScene.sceneRes.tutorialTargetMark.SetActive(false);
                }

                D.selfController.Stop(true, true);
                yield return null;

                TimerManager.SetTimeScale("Tutorial", 0.0f);
            }

            // Both shortcut waits poll showCandidate each frame. MoveToTarget and
            // WaitForShowHpShortcut then also run the base wait with the same name, while
            // WaitForHideHpShortcut ends here.
            if (waitName == "WaitForShowHpShortcut")
            {
                while (!hpShortcutSlots.showCandidate)
                {
                    yield return null;
                }
            }

            if (waitName == "WaitForHideHpShortcut")
            {
                while (hpShortcutSlots.showCandidate)
                {
                    yield return null;
                }
                yield break;
            }

            yield return base._ProcessCustomWait(waitName);
        }

        public override void Release()
        {
            base.Release();

            // 그 동안 안받았으면 한 번 지급한다.
            if ((isRewarded == false) && (isComplete) && D.selfCharacter)
            {
                // The fallback is a new unidentified instance with the configured count, set up
                // and then logged as a tutorial reward when the self character exists.
                mRewardedItem = ItemManager.instance.CreateInstance(firstDropItem.templateGuid, Guid.NewGuid()) as Item;
                mRewardedItem.isUnknown = true;
                mRewardedItem.itemCount = firstDropItem.itemCount;
                mRewardedItem.SetupItem(true);

                if (D.selfCharacter)
                {
                    D.selfCharacter.AddSystemLog(NetworkSystemLogLevel.Information, "Tutorial.Reward", string.Empty, "Tutorial", "Hunting")
                                    .AddLogValues(mRewardedItem, "Item");
                }

                // Clears the reward drop that _ProcessTutorial seeded before the item goes
                // straight into the hunting bag.
                TutorialManager.instance.tutorialRewardDropItem.Clear();

                D.selfCharacter.huntingBag.AddItemForce(mRewardedItem, true, null, "Tutorial.Reward", true);
                // Setting the flag, saving and flushing right after the add stops a later Release
                // from granting the item again.
                isRewarded = true;
                SaveData(true);
                NetworkDataContainerExtension.FlushNetworkData();
            }

            // The remaining cleanup runs whether or not the step finished: it unfreezes the game,
            // re-enables input, makes the self character targetable, resumes AI and unhooks the
            // four callbacks.
            TimerManager.RemoveTimeScale("Tutorial");

            if (D.selfCharacter)
            {
                controllerInput = D.selfController.GetComponent<PlayerControllerInput>();
                if (controllerInput)
                {
                    controllerInput.enabled = true;
                    controllerInput.ignoreHoverUi = false;
                }
                D.selfCharacter.actor.unTargettable = false;
                D.selfController.PlayAi();
                if (D.selfCharacter.huntingBag)
                {
                    D.selfCharacter.huntingBag.onChangeItem.Remove(OnChangeHuntingBag1);
                    D.selfCharacter.huntingBag.onChangeItemCount.Remove(OnChangeHuntingBag2);
                }
                if (D.selfCharacter.itemInventory)
                {
                    D.selfCharacter.itemInventory.onChangeItem.Remove(OnChangeInventory1);
                    D.selfCharacter.itemInventory.onChangeItemCount.Remove(OnChangeInventory2);
                }
                // The backups are written to whatever actor is targeted now, and only when both
                // values were captured.
                if (D.selfController.targetActor && mBackupDamage > 0.0f && mBackupDefense > 0.0f)
                {
                    D.selfController.targetActor.character.factorContainer.PhysicalDamage = mBackupDamage;
                    D.selfController.targetActor.character.factorContainer.PhysicalDefense = mBackupDefense;
                }
            }

            if (DataProxy.instance)
            {
                DataProxy.instance.showBarEditor = false;
            }
        }

        /// <summary>
        /// Set by the inventory callbacks and polled by ProcessPotion. Reset and ProcessPotion
        /// clear it.
        /// </summary>
        bool mHpPotionUsed;
        protected override IEnumerator _ProcessTutorial()
        {
            speaker = "Jacob";

            // Seeds the reward drop only while unrewarded, and hooks the bag before any section
            // runs so that an arrival during play is caught.
            if (!isRewarded)
            {
                TutorialManager.instance.tutorialRewardDropItem.CopyFrom(firstDropItem);
            }
            // 획득 아이템 가로채기 연결
            D.selfCharacter.huntingBag.onChangeItem.Add(OnChangeHuntingBag1);
            D.selfCharacter.huntingBag.onChangeItemCount.Add(OnChangeHuntingBag2);

            yield return ProcessMove();
            yield return ProcessPotion();
            if (isRewarded == false)
            {
                yield return ProcessPickItem();
            }
        }

        IEnumerator ProcessMove()
        {
            while (!D.selfScene || !D.selfController.isPlayingGame) yield return null;
            Scene scene = D.selfScene;
            SceneRes sceneRes = scene ? D.selfScene.sceneRes : null;

            // 플레이어 입력 차단 및 위치 조정
            controllerInput = D.selfController.GetComponent<PlayerControllerInput>();
            controllerInput.enabled = false;
            if (D.selfController.isPlayingAuto)
            {
                D.selfController.ToggleAutoPlay();
            }

            // 타겟 잡히지 않게 하고
            D.selfCharacter.actor.unTargettable = true;
            // Stop and go pos
            D.selfController.StopAi(true);
            D.selfController.Stop(true, true);
            // Moves the self character to the scene's default teleport target and pushes other
            // characters out of the tutorial zone.
            D.selfCharacter.pathMover.Warp(scene.defaultTeleportTarget.targetPosition);
            scene.spawnManager.WarpCharactersOutOfBounds(scene.sceneRes.tutorialZone);

            Guid monsterGuid = firstHuntingMonsterGuid;
            // Looks up the already spawned monster by the template id. Every later monster step is
            // skipped if none is found.
            mFirstMonsterInstance = scene.spawnManager.GetSpawnedCharacter(monsterGuid);

            if (mFirstMonsterInstance)
            {
                if (AppManager.debugMode)
                {
                    LogMon.Log("TutorialStep_02.ProcessMvoe() : change monster position (" + mFirstMonsterInstance.position.ToString() + ") to (" + sceneRes.tutorialSpawnPosition.ToString() + ")", mFirstMonsterInstance);
                }

                mFirstMonsterInstance.pathMover.Warp(sceneRes.tutorialSpawnPosition);
            }

            // 한 틱 대기 (BF 초기화가 되기 때문에 여기서 초기화 후 BF 임의 수정)
            yield return null;
            TimerManager.SetTimeScale("Tutorial", 0.0f);
            if (mFirstMonsterInstance)
            {
                // 일시적으로 첫 몬스터를 약화
                mBackupDamage = mFirstMonsterInstance.factorContainer.PhysicalDamage;
                mBackupDefense = mFirstMonsterInstance.factorContainer.PhysicalDefense;
                mFirstMonsterInstance.baseFactorContainer.PhysicalDamage *= firstMonsterDamageScale;
                mFirstMonsterInstance.baseFactorContainer.PhysicalDefense *= firstMonsterDefenseScale;
                mFirstMonsterInstance.factorContainer.UpdateValues(false);

                mFirstMonsterInstance.basePointContainer.MaxHP *= 2.0f;
                mFirstMonsterInstance.pointContainer.UpdateValues(false);
                mFirstMonsterInstance.pointContainer.HPRate = 1.0f;

                // Warps the monster to the spawn position a second time after the frame wait and
                // the stat changes.
                mFirstMonsterInstance.pathMover.Warp(sceneRes.tutorialSpawnPosition);
            }

            yield return ProcessTutorial("Tutorial/Hunting/Intro", "Upper");
        }

        IEnumerator ProcessPotion()
        {
            // 소모품을 가지고 있지 않으면 넘어간다.
            List<ItemUsable> usables = new List<ItemUsable>();
            D.selfCharacter.itemInventory.FindItems<ItemUsable>(x=> (x.usableType == UsableItemType.HPPotion), usables);
            // With no HP potion, the section ends before the inventory callbacks are ever hooked.
            if (usables.Count == 0)
            {
                // 튜토리얼 타이머 제거
                TimerManager.RemoveTimeScale("Tutorial");
                yield break;
            }

            // Hooks inventory changes, then polls each frame until one of them involves an HP
            // potion.
            D.selfCharacter.itemInventory.onChangeItem.Add(OnChangeInventory1);
            D.selfCharacter.itemInventory.onChangeItemCount.Add(OnChangeInventory2);

            mHpPotionUsed = false;
            while (!mHpPotionUsed)
            {
                yield return null;
            }

            // Restores the backed-up stats to the current target, then freezes the game for the
            // potion dialog and unhooks the callbacks before it starts.
            if (D.selfController.targetActor)
            {
                D.selfController.targetActor.character.factorContainer.PhysicalDamage = mBackupDamage;
                D.selfController.targetActor.character.factorContainer.PhysicalDefense = mBackupDefense;
            }

            TimerManager.SetTimeScale("Tutorial", 0.0f);

            D.selfCharacter.itemInventory.onChangeItem.Remove(OnChangeInventory1);
            D.selfCharacter.itemInventory.onChangeItemCount.Remove(OnChangeInventory2);

            yield return ProcessTutorial("Tutorial/Hunting/Potion", "Upper");
            yield return ProcessCloseDialog();

            TimerManager.RemoveTimeScale("Tutorial");
        }

        /// <summary>
        /// Any slot change carrying an HP potion sets the flag; the reason for the change is not
        /// checked.
        /// </summary>
        void OnChangeInventory1(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
        {
            ItemUsable usable = item as ItemUsable;
            if (usable && usable.usableType == UsableItemType.HPPotion)
            {
                mHpPotionUsed = true;
            }
        }

        /// <summary>
        /// Same check as OnChangeInventory1, for count changes.
        /// </summary>
        void OnChangeInventory2(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item item, int itemCount)
        {
            ItemUsable usable = item as ItemUsable;
            if (usable && usable.usableType == UsableItemType.HPPotion)
            {
                mHpPotionUsed = true;
            }
        }

        /// <summary>
        /// A reference match with mRewardedItem marks the step rewarded and complete and saves at
        /// once, so Release will not grant the item again.
        /// </summary>
        private void OnChangeHuntingBag1(NorneFen.GDK.ItemBag itemBag, int index, NorneFen.GDK.Item item)
        {
            if (mRewardedItem == item)
            {
                isRewarded = true;
                isComplete = true;
                SaveData(true);
                NetworkDataContainerExtension.FlushNetworkData();
            }
        }

        /// <summary>
        /// Same as OnChangeHuntingBag1, for count changes.
        /// </summary>
        private void OnChangeHuntingBag2(NorneFen.GDK.ItemBag itemBag, NorneFen.GDK.Item item, int itemCount)
        {
            if (mRewardedItem == item)
            {
                isRewarded = true;
                isComplete = true;
                SaveData(true);
                NetworkDataContainerExtension.FlushNetworkData();
            }
        }

        IEnumerator ProcessPickItem()
        {
            // When already rewarded, this finds the unidentified drop in the hunting bag and skips
            // the dialog if it is gone. Otherwise it polls each frame until a bag callback sets
            // isRewarded.
            if (isRewarded)
            {
                List<Item> items = new List<Item>();
                D.selfCharacter.huntingBag.FindItems<Item>(x =>(x.templateId == firstDropItem.templateGuid && x.isUnknown), items);
                if (items.Count == 0)
                {
                    yield break;
                }
                mRewardedItem = items[0];
            }

            while (isRewarded == false)
            {
                yield return null;
            }

            // 튜토리얼 타임스케일
            TimerManager.SetTimeScale("Tutorial", 0.0f);
            yield return ProcessTutorial("Tutorial/Hunting/Item", "Upper");
        }
    }
}
